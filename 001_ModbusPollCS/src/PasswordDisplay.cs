/*
 * Shows a password register in one register row. The constructor splits the register's Range text
 * into trimmed comma-separated entries, Apply lays out and styles the row's controls, and
 * ValueRead shows the first entry that begins with the read number. Compare checks a RegisterInfo
 * from a file against this register at the same address: it shows the file value beside the live
 * one and marks a differing description in red. ValueWrite turns the entered text into a
 * single-register write at this register's address.
 */
using MBView;
using ModBusPlusComponent;
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;




namespace Modbus_Poll_CS
{
    class PasswordDisplay : IDisplayMode
    {
        /*
		 * индикация паролей
		 */

        const int width = 100;
        const int offset = 4;

        readonly RegisterInfo _info;
        readonly String[] _items;

        public PasswordDisplay(RegisterInfo info)
        {
            _info = info;
            // Entries are trimmed so that a Range of "1, 2" yields "1" and "2", and prefix
            // matching in ValueRead is not thrown off by leading spaces.
            _items = _info.Range.Split(',');
            for (int i = 0; i < _items.Length; i++) _items[i] = _items[i].Trim();
        }

        private string GetToolTip()
        {
            var text = $"Рег. {_info.Address.address}";
            // The access level is added only for read-write registers whose level is not Any.
            if (_info.IsRW && _info.Access != AccessLevel.Any) text += $"  ({Utilities.AccessLevelToString(_info.Access)})";
            if (_info.HWAddr != string.Empty) text += $"\n({_info.HWAddr})";
            return text;
        }

        public void Apply(RegisterControls controls)
        {
            controls.Visible = true;
            controls.CanClick = true;
            controls.ClearOnClick = true;
            controls.ToolTip = GetToolTip();

            controls.Value.Width = width;
            controls.Value.BackColor = SystemColors.ControlLightLight;

            controls.Input.Width = width;

            // Description starts 4 px to the right of Value, and Compare moves it again if the
            // file value is shown between them.
            controls.Description.Left = controls.Value.Right + offset;
            controls.Description.Text = _info.Description;
            controls.Description.ForeColor = SystemColors.ControlText;

            controls.Index.Text = _info.Name;
            controls.Index.Visible = true;

            controls.Input.Visible = false;
            controls.Combo.Visible = false;
            controls.FileValue.Visible = false;

            controls.RWLabel.Visible = false;
        }

        public void Blank(RegisterControls controls)
        {
            controls.Value.Text = "";
        }

        public void Compare(RegisterControls controls, RegisterInfo info)
        {
            if (info == null) return;
            // Info for any other address is ignored, so nothing changes.
            if (_info.Address.address != info.Address.address) return;
            // The file value column takes the same width as Value and is right-aligned to match
            // it.
            if (info.Value != string.Empty && info.T)
            {
                controls.FileValue.Visible = true;
                controls.FileValue.Text = info.Value;
                controls.FileValue.Left = controls.Value.Right + offset;
                controls.FileValue.Width = controls.Value.Width;
                controls.FileValue.TextAlign = ContentAlignment.MiddleRight;

                controls.Description.Left = controls.FileValue.Right + offset;
            }
            if (_info.Description != info.Description)
            {
                controls.Description.ForeColor = Color.Red;
                controls.CompareToolTip = $"Описание в файле:\n{info.Description}";
            }
        }

        public void ValueRead(RegisterControls controls, int value)
        {
            string val = value.ToString();
            // This is a prefix match taken in Range order. With entries "12 a","1 b" and value 1,
            // "12 a" is shown. If nothing matches, the previous text stays.
            foreach (string item in _items.Where(item => item.StartsWith(val)))
            {
                controls.Value.Text = item;
                return;
            }
        }

        /// <summary>
        /// int.Parse throws FormatException on text that is not a whole number.
        /// </summary>
        public ModBusPlus.WriteSingleEventArgs ValueWrite(RegisterControls controls, string value)
        {
            // пароли пишутся как есть
            return new ModBusPlus.WriteSingleEventArgs
            {
                Value = int.Parse(value),
                Address = new BitAddress(_info.Address.address, -1)
            };
        }

        /// <summary>
        /// Hiding only clears the row's Visible flag, while showing also resets the inner controls
        /// to the layout Apply sets.
        /// </summary>
        public void SetVisible(RegisterControls controls, bool state)
        {
            controls.Visible = state;
            if (!state) return;
            controls.Index.Visible = true;
            controls.Input.Visible = false;
            controls.Combo.Visible = false;
            controls.FileValue.Visible = false;
            controls.RWLabel.Visible = false;
        }


    }
}
