/*
 * Shows one page of controls at a time from a set of pages, and rebuilds the form whenever the
 * page changes. CreateControls stores the pages and opens the first one. SetPage wraps the index,
 * clears the current controls and updaters, rebuilds the new page through the base View, and
 * reports the new index to the callback given to the constructor. While a page is built, the
 * override first adds navigation controls: page-number text, next and previous buttons, direct
 * page buttons and a drop-down page list. It then lets the base create the value-driven controls.
 * Every navigation handler works through the shared _pages and _curPage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MBView.Controls.Updaters;

namespace MBView.Controls
{
    public class MultiPageView : View
    {
        #region Private Fields

        /// <summary>
        /// Pages in the order the source dictionary enumerates its values; navigation indexes into
        /// this list.
        /// </summary>
        private List<ControlsPage> _pages;
        /// <summary>
        /// -1 means no page is shown yet. SetPage returns early when asked for the page already
        /// shown, so this value lets page 0 be opened.
        /// </summary>
        private int _curPage = -1;
        /// <summary>
        /// Called with the new page index after each page change; only the public constructor sets
        /// it.
        /// </summary>
        private OnPageSetDelegate _pageSet;
        #endregion Private Fields

        #region Public Delegates

        public delegate void OnPageSetDelegate(int i);

        #endregion Public Delegates

        #region Public Constructors

        public MultiPageView(WriteValueDelegate @delegate, OnPageSetDelegate pageSet) : base(@delegate)
        {
            _pageSet = pageSet;
            InitializeComponent();
        }

        /// <summary>
        /// Passes no write delegate to the base and leaves the page callback unset.
        /// </summary>
        protected MultiPageView() : base(null)
        {
            InitializeComponent();
        }

        #endregion Public Constructors

        #region Public Methods

        public void CreateControls(Dictionary<int, ControlsPage> pages)
        {
            // Reset so that SetPage(0) below is not skipped when page 0 was already current before
            // reloading.
            _curPage = -1;
            _pages = pages.Values.ToList();

            SetPage(0);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Navigation controls are added before the base adds the updater-driven ones, so they come
        /// first in Controls.
        /// </summary>
        protected override void OnCreateControls(ControlsPage page)
        {
            CreateActionControls(page);
            base.OnCreateControls(page);
        }

        #endregion Protected Methods

        #region Private Methods

        private void CreateActionControls(ControlsPage page)
        {
            // Each control's failure is caught separately, so one bad entry shows an error box and
            // the rest of the page is still built.
            foreach (var c in page.Controls)
                try
                {
                    switch (c.displayType)
                    {
                        // These display types are handled by the base View's updaters and are
                        // skipped here.
                        case ControlData.DisplayType.None:
                        case ControlData.DisplayType.V:
                        case ControlData.DisplayType.L:
                        case ControlData.DisplayType.P:
                        case ControlData.DisplayType.T:
                        case ControlData.DisplayType.G:
                        case ControlData.DisplayType.A:
                        case ControlData.DisplayType.Combo:
                        case ControlData.DisplayType.Rect:
                        case ControlData.DisplayType.B:
                            
                            continue;
                        case ControlData.DisplayType.PageNumber:
                            // The text is fixed at build time. SetPage sets _curPage before
                            // rebuilding, so on index 1 of 3 pages it reads "2/3".
                            var text = new BaseText(c){Text = $"{_curPage + 1}/{_pages.Count}"};
                            Controls.Add(text);
                            continue;
                        case ControlData.DisplayType.ScreenButton:
                            // The value display type picks the button's action: SL opens a page
                            // list, SN and SP step forward and back, and any other value jumps to
                            // the page id stored on the button.
                            switch (c.valueDisplayType)
                            {
                                case ControlData.ValueDisplayType.SL:
                                    var pagesButton = new PagesButton(this, _pages.Select(p => p.Name).ToArray(), _curPage, c);
                                    pagesButton.PageSelected += PageSelected;
                                    Controls.Add(pagesButton);
                                    break;
                                case ControlData.ValueDisplayType.SN:
                                    var nextButton = new ActionButton(c);
                                    nextButton.Click += NextPageClick;
                                    Controls.Add(nextButton);
                                    break;
                                case ControlData.ValueDisplayType.SP:
                                    var prevButton = new ActionButton(c);
                                    prevButton.Click += PrevPageClick;
                                    Controls.Add(prevButton);
                                    break;
                                default:

                                    var pageButton = new ActionButton(c);
                                    pageButton.Click += PageButtonClick;
                                    Controls.Add(pageButton);
                                    break;
                            }

                            continue;
                        default:
                            continue;
                    }
                }
                catch (Exception ex)
                {
                    new ErrorMessageBox(new Exception($"Error Occured during creating of control with name \"{c.name}\"", ex)).Show();
                }
        }

        private void PageSelected(object sender, PagesButton.PageSelectEventArgs e)
        {
            SetPage(e.Index);
        }

        private void PageButtonClick(object sender, EventArgs e)
        {
            // Only ActionButton senders carry a page id; other senders are ignored.
            if (sender is ActionButton btn)
            {
                SetPage(btn.pageId);
            }
        }

        #region OnPageSelected

        /// <summary>
        /// Gap kept between a right-aligned page list and the view's right edge.
        /// </summary>
        private const int RightMargin = 20;

        /// <summary>
        /// Picture button that opens a hidden ListBox of page names; picking an entry raises
        /// PageSelected with that entry's index and name.
        /// </summary>
        private class PagesButton : PictureBase
        {
            private ListBox _pages;
            private MultiPageView _view;

            public PagesButton(MultiPageView view, string[] pages, int curPage, ControlData data) : base(data)
            {
                // Exactly one state is required, because its image is the button face.
                if (data.states.Length != 1)
                {
                    throw new Exception("Action Button must be provided with 1 state");
                }

                Image = ImageProvider.Provider[data.states[0].image];
                _view = view;
                _pages = new ListBox();
                _pages.Items.AddRange(pages);
                // Highlights the current page. It is set before the handler is attached, so it
                // does not raise PageSelected.
                _pages.SelectedIndex = curPage;
                _pages.SelectedIndexChanged += OnPageSelected;
                _pages.LostFocus += PagesLostFocus;
                _pages.KeyPress += OnKeyPress;
                _pages.Visible = false;
                _pages.Font = new Font("Arial", 13f);
                var font = _pages.Font;
                // The list is as wide as the widest page name plus 20 px padding; Max throws on an
                // empty name array.
                var width = pages.Max((s) => TextRenderer.MeasureText(s, font).Width);
                width += 20;
                _pages.Width = width;
                // If centring the list on the button's x would pass the view's right edge, the
                // list is right-aligned inside the view. If the button is near the left edge, the
                // list starts at x 0. Otherwise it is centred on the button's x. With width 120
                // and the button at x 50, 50 < 60, so the list starts at 0.
                if (_view.Width < Location.X + width / 2)
                    _pages.Location = new Point(_view.Width - width - RightMargin, Location.Y);
                else if (Location.X < width / 2)
                    _pages.Location = new Point(0, Location.Y);
                else
                    _pages.Location = Location - new Size(width / 2, 0);
                _pages.IntegralHeight = true;
                var itemHeight = _pages.ItemHeight;
                
                // Room for at most 10 rows, scaled by 1.6; for example, 4 pages with 20 px items
                // give 4 * 20 * 1.6 = 128 px.
                var height = (int)(Math.Min(10, pages.Length) * itemHeight * 1.6);
                _pages.Height = height;
                // The list is added to the view rather than to the button, so it can extend past
                // the button and is removed with the view's controls on Clear.
                _view.Controls.Add(_pages);
                Click += PagesButton_Click;
            }

            private void OnKeyPress(object sender, KeyPressEventArgs e)
            {
                if (e.KeyChar == (char) Keys.Escape)
                {
                    _pages.Visible = false;
                }
            }

            private void PagesLostFocus(object sender, EventArgs e)
            {
                _pages.Visible = false;
            }

            private void PagesButton_Click(object sender, EventArgs e)
            {
                _pages.Visible = true;
                _pages.Focus();
            }
            private void OnPageSelected(object sender, EventArgs e)
            {
                // SelectedIndex becomes -1 when the selection is cleared; that change is ignored.
                if (_pages.SelectedIndex == -1) return;
                _pages.Visible = false;
                PageSelected(this, new PageSelectEventArgs{Index = _pages.SelectedIndex, Name = (string)_pages.SelectedItem});
            }


            public class PageSelectEventArgs : EventArgs
            {
                public int Index { get; set; }
                public string Name { get; set; }
            }


            public event EventHandler<PageSelectEventArgs> PageSelected;

            /// <summary>
            /// Unhooks the list's handlers and drops the list and view references; the list itself
            /// stays in the view's Controls.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                _pages.SelectedIndexChanged -= OnPageSelected;
                _pages.LostFocus -= PagesLostFocus;
                _pages.KeyPress -= OnKeyPress;
                _pages = null;
                Click -= PagesButton_Click;
                _view = null;
                base.Dispose(disposing);
            }
        }
        #endregion


        private void SetPage(int i)
        {
            // This check runs before wrapping. With one page, Next asks for index 1, passes the
            // check, wraps to 0 and rebuilds the same page.
            if (_curPage == i) return;

            // Wraps around: with 3 pages, Prev from 0 asks for -1 and lands on 2, and Next from 2
            // asks for 3 and lands on 0.
            if (i < 0)
                _curPage = _pages.Count - 1;
            else if(i >= _pages.Count)
                _curPage = 0;
            else _curPage = i;
            // Removes the old controls and disposes their updaters before the new page is built.
            Clear();
            var page = _pages[_curPage];
            // Calls the base View.CreateControls, which reaches the OnCreateControls override
            // above.
            CreateControls(page);
            OnPageSet(_curPage);
        }

        /// <summary>
        /// Passes _curPage rather than the argument i; both hold the same value when called from
        /// SetPage.
        /// </summary>
        protected virtual void OnPageSet(int i)
        {
            _pageSet(_curPage);
        }

        private void PrevPageClick(object sender, EventArgs e)
        {
            SetPage(_curPage - 1);
        }

        private void NextPageClick(object sender, EventArgs e)
        {
            SetPage(_curPage + 1);
        }

        /// <summary>
        /// Sets the icon and an initial client size; View.CreateControls later replaces the size
        /// with 800 x 480.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(MultiPageView));
            SuspendLayout();
            // 
            // MultiPageView
            // 
            Icon = ((Icon) resources.GetObject("$this.Icon"));
            ClientSize = new Size(282, 253);
            Name = "MultiPageView";
            ResumeLayout(false);
        }

        #endregion Private Methods
    }
}
