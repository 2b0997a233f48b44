/*
 * Same 20-address paging as the plain index-range display, but with file info an extra
 * registration page is appended after the register blocks, showing the 20 addresses from 1960.
 * Page numbers and start addresses then no longer match one to one: later pages are shifted back
 * one block when computing addresses, and SelectPageByRegister shifts forward. Display, Update and
 * Compare all go through StartIndex, so they follow this mapping.
 */
using Modbus_Poll_CS.Rows;

namespace Modbus_Poll_CS.PagesDisplays {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using MBView;

    internal class IndexRangeWithRegPagesDisplay : IPagesDisplay {
        private readonly MBScanForm _form;
        private readonly MBScanFileInfo _info;
        private readonly string[] _pages;
        private int _curPage; 
        private int _prevPage;
        public const int PageStep = 20;
        public const int RegisterIndex = 1960 ;

        public static readonly string[] IndexedPages = GeneratePagesTill(10000);

        private static string[] GeneratePagesTill(int num) {
            var strings = new string[(num / PageStep) + (num % PageStep != 0 ? 1 : 0)];
            for (var i = 0; i < strings.Length; i++) {
                strings[i] = $"Рег.{i * PageStep}-{i * PageStep + PageStep - 1}";
            }

            return strings;
        }

        /// <summary>
        /// Index of the registration page; stays -1 without file info, which makes StartIndex plain
        /// page times 20.
        /// </summary>
        private int _registerPage = -1;
        /// <summary>
        /// With 45 registers, pages 0-2 start at 0, 20 and 40, page 3 is the registration page at
        /// 1960, and page 4 maps back to block 3 at 60. The &gt; 0 test means a registration page
        /// at index 0 (no registers) shifts nothing.
        /// </summary>
        private int StartIndex => _curPage == _registerPage ? RegisterIndex : ((_curPage > _registerPage && _registerPage > 0 ? _curPage - 1 : _curPage) * PageStep);
        public IEnumerable<int> Addresses => Enumerable.Range(StartIndex, PageStep);

        public IndexRangeWithRegPagesDisplay(MBScanForm form, MBScanFileInfo info) {
            _form = form;
            _info = info;
            if (_info != null) {
                _pages = GeneratePagesTill(_info.RegCount).Append("Регистрация устройства").ToArray();
                // The appended title is last, so its index equals the number of register blocks.
                _registerPage = _pages.Length - 1;
            }
        }

        public void Switch() {
            ComboBox combo = _form.PageTitlesCombo;
            combo.Visible = true;
            combo.Items.Clear();
            combo.Items.AddRange(_pages ?? IndexedPages);
            combo.SelectedIndex = 0;
            // Forces the next Display to redraw.
            _prevPage = -1;
        }

        public void Compare(MBScanFileInfo info) {
            int start = StartIndex;
            for (int i = 0; i < PageStep; i++) {
                if (_info.Registers.ContainsKey(i + start)) {
                    RegisterControls controls = _form.RegisterControls[i];
                    var key = (i + start).ToString();
                    if (info.RegisterToName.TryGetValue(key, out RegisterInfo other)) {
                        controls.Display.Compare(controls, other);
                    }
                }
            }
        }

        public bool Display() {
            _curPage = Math.Max(_curPage, 0);
            // Unchanged page: keep the current bindings.
            if (_curPage == _prevPage) {
                return true;
            }

            _prevPage = _curPage;
            // Pages past the title list, reachable through NextPage, leave the combo unselected.
            _form.PageTitlesCombo.SelectedIndex = _curPage >= (_pages ?? IndexedPages).Length ? -1 : _curPage;
            int start = StartIndex;
            for (int i = 0; i < PageStep; i++) {
                RegisterControls controls = _form.RegisterControls[i];
                // Addresses from 1960 up are bound like any others: to the file's row if it
                // describes them, else to a DefaultDisplay.
                if (_info == null || !_info.RegisterRows.ContainsKey(i + start)) {
                    controls.Display = new DefaultDisplay(i + start);
                } else {
                    IRowDisplay row = _info.RegisterRows[i + start];
                    row.Apply(controls, null);
                }

                controls.Index.Text = Convert.ToString(i + start);
                controls.Index.Visible = true;
            }

            return true;
        }

        public void NextPage() {
            _curPage++;
        }

        public void PrevPage() {
            if (_curPage != 0) {
                _curPage--;
            }
        }

        public void SelectPage(int pageIndex) {
            _curPage = pageIndex;
        }

        public void SelectPageByRegister(int index) {
            // Block arithmetic: register 45 selects page 2, which covers addresses 40-59. From the
            // registration page on, each block's page comes one later, past the inserted page.
            _curPage = index / PageStep;
            // Without file info _registerPage is -1, so no shift happens.
            if (_registerPage > 0 && _curPage >= _registerPage) {
                _curPage++;
            }
        }

        public void Update(Dictionary<int, int> data) {
            if (data != null) {
                var vals = new short[PageStep];
                int start = StartIndex;
                for (int i = 0; i < PageStep; i++) {
                    // Needs a value for every address on the page, the registration block
                    // included, or the indexer throws; values are cut to 16 bits.
                    vals[i] = (short)data[i + start];
                }

                _form.DoUpdate(vals);
            }
        }
    }
}
