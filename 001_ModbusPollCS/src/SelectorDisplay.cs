/*
 * Shows a register whose value picks one of a list of "value:text" items, using a combo for
 * writable registers and a label for read-only ones. Apply sets up the row, ValueRead maps each
 * read value to its item, and ValueWrite turns a chosen item back into a write request. Compare
 * shows the value and description from another configuration and marks differences in red;
 * ValueRead later colors against the text Compare put in FileValue.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using MBView;
namespace Modbus_Poll_CS
{
    class SelectorDisplay : IDisplayMode
    {
        private const int width = 80;
        private const int offset = 4;
        private readonly RegisterInfo _info;
        private readonly string[] _items;
        private readonly int _optWidth;
        private readonly string _description;
        private readonly Dictionary<int, int> _valueToItemIndex;

        /// <summary>
        /// Items come from altItems when given, otherwise from the comma-separated Range; each item
        /// is trimmed in place, so a passed altItems array is changed.
        /// </summary>
        public SelectorDisplay(RegisterInfo info, string[] altItems = null)
        {
            _info = info;
            _items = altItems ?? _info.Range.Split(',');
            _valueToItemIndex = new Dictionary<int, int>(_items.Length);
            for (int i = 0; i < _items.Length; i++)
            {
                _items[i] = _items[i].Trim();
                // The part before the first colon must be an integer or int.Parse throws; for "2:
                // Auto" the key is 2, and a repeated value maps to its last item.
                int value = int.Parse(_items[i].Split(':')[0]);
                _valueToItemIndex[value] = i;
                _optWidth = Math.Max(_items[i].Length, _optWidth);
            }
            _description = _info.Description;
            // With Units "V" and Description "Supply", the text becomes "(V) Supply".
            if (_info.Units != string.Empty)
            {
                _description = $"({_info.Units}) {_description}";
            }
        }

        private string GetToolTip()
        {
            StringBuilder bldr = new StringBuilder(offset + _items.Length * 2);
            bldr.Append("Рег. ").Append(_info.Address.address);
            if (_info.HWAddr != string.Empty)
            {
                bldr.Append($"\n({_info.HWAddr})");
            }
            // Writable registers with a restricted access level show that level; all others list
            // every item on its own line.
            if (_info.IsRW && _info.Access != AccessLevel.Any)
            {
                bldr.Append($"  ({_info.Access.AccessLevelToString()})");
            }
            else
            {
                foreach (var item in _items)
                {
                    bldr.Append('\n').Append(item);
                }
            }
            return bldr.ToString();
        }

        public void Apply(RegisterControls controls)
        {
            RestoreDefaultDisplay(controls);
            controls.CanClick = _info.IsRW;
            controls.ToolTip = GetToolTip();
            controls.Value.ForeColor = SystemColors.ControlText;
            controls.Description.ForeColor = SystemColors.ControlText;
            controls.Combo.Items.Clear();
            // Width is the longest item length times the font size in points, with a minimum of
            // 80: 12 characters at 8.25 gives 99, while 6 characters gives 49 and falls back to
            // 80.
            var width = Math.Max((int)(_optWidth * controls.Value.Font.Size), SelectorDisplay.width);
            controls.Value.Width = width;
            controls.Combo.Width = width;
            if (_info.IsRW)
            {
                controls.Combo.Items.AddRange(_items);
                controls.Combo.Visible = true;
                controls.Value.Visible = false;
            }
            else
            {
                controls.Value.TextAlign = ContentAlignment.MiddleLeft;
                controls.Combo.Visible = false;
                controls.Value.Visible = true;
                controls.Value.BackColor = SystemColors.Control;
            }
            controls.Description.Left = controls.Value.Right + offset;
            controls.Description.Text = _description;
            controls.Description.ForeColor = SystemColors.ControlText;

            controls.CompareToolTip = null;
            controls.Index.Text = _info.Name;
        }

        public void Compare(RegisterControls controls, RegisterInfo info)
        {
            // Only a register at the same address is compared; anything else, including null,
            // leaves the row unchanged.
            if (info is null || _info.Address.address != info.Address.address) 
                return;

            // A numeric file value is shown as its matching item text, so an unlisted number
            // leaves FileValue empty; non-numeric text is shown as is.
            if (info.Value != string.Empty && info.T)
            {
                controls.FileValue.Visible = true;
                if (int.TryParse(info.Value, out int k))
                {
                    var item = GetItem(k, _items);
                    controls.FileValue.Text = item.Value;
                }
                else
                {
                    controls.FileValue.Text = info.Value;
                }
                controls.FileValue.Left = controls.Value.Right + offset;
                controls.FileValue.Width = controls.Combo.Width;
                controls.FileValue.TextAlign = ContentAlignment.MiddleLeft;
                controls.Description.Left = controls.FileValue.Right + offset;
            }
            // This compares against the raw description, not the label text, so the units prefix
            // does not count as a difference.
            if (_info.Description != info.Description)
            {
                controls.Description.ForeColor = Color.Red;
                controls.CompareToolTip = "Описание в файле:\n" + info.Description;
            }
        }

        /// <summary>
        /// Returns the item index and text, or -1 and null when the value matches no item.
        /// </summary>
        private KeyValuePair<int, string> GetItem(int value, string[] items)
        {
            if (_valueToItemIndex.TryGetValue(value, out int index))
            {
                return new KeyValuePair<int, string>(index, items[index]);
            }
            return new KeyValuePair<int, string>(-1, null);
        }

        /// <summary>
        /// With items "0: Off" and "1: On" and val 1, the index is 1 and the text is "1: On"; val 5
        /// gives -1 and null.
        /// </summary>
        public void ValueRead(RegisterControls controls, int val)
        {
            controls.Value.Text = Convert.ToString(val);
            var item = GetItem(val, _items);
            var itemText = item.Value;
            var index = item.Key;
            bool exists = index != -1;
            if (_info.IsRW)
            {
                // An unlisted value hides the combo and shows the raw number, unless the input
                // control is visible.
                if (!exists)
                {
                    controls.Combo.SelectedIndex = -1;
                    controls.Combo.Visible = false;
                    controls.Value.Visible = !controls.Input.Visible;
                }
                else
                {
                    // The selection is left alone while the list is open, so a read does not
                    // override the user's pick, and it is set only when it changes.
                    if (controls.Combo.SelectedIndex != index && !controls.Combo.DroppedDown)
                    {
                        controls.Combo.SelectedIndex = index;
                    }
                    controls.Combo.Visible = true;
                    controls.Value.Visible = false;
                }
            }
            else
            {
                controls.Value.TextAlign = exists ? ContentAlignment.MiddleLeft : ContentAlignment.MiddleRight;
                controls.Value.Text = exists ? itemText : val.ToString();
            }
            // Compares the file text with the choice of the value read, which the combo selects
            // for writable rows and the label shows for read-only ones.
            if (controls.FileValue.Visible && !controls.Combo.DroppedDown)
            {
                controls.FileValue.ForeColor = controls.FileValue.Text != itemText ? Color.Red : SystemColors.ControlText;
            }
        }

        public ModBusPlusComponent.ModBusPlus.WriteSingleEventArgs ValueWrite(RegisterControls controls, string value)
        {
            // Takes the number before the first colon, so "1: On" writes 1; a value without a
            // leading integer makes int.Parse throw.
            int val = int.Parse(value.Split(':')[0]);
            return new ModBusPlusComponent.ModBusPlus.WriteSingleEventArgs()
            {
                Address = new ModBusPlusComponent.BitAddress(_info.Address.address, -1),
                Value = val
            };
        }

        /// <summary>
        /// Shows both the value and the combo; Apply and ValueRead then hide whichever one does not
        /// fit the register.
        /// </summary>
        private void RestoreDefaultDisplay(RegisterControls controls)
        {
            controls.RWLabel.Visible = false;
            controls.FileValue.Visible = false;
            controls.Value.Visible = true;
            controls.Combo.Visible = true;
            controls.Description.Visible = true;
            controls.Index.Visible = true;
            controls.ClearOnClick = false;
        }

        public void Blank(RegisterControls controls)
        {
            controls.Combo.SelectedIndex = -1;
            controls.Value.Text = "";
        }

        /// <summary>
        /// Hiding hides the whole row; showing restores the control set Apply chose for read-only
        /// or writable registers, with the file value hidden.
        /// </summary>
        public void SetVisible(RegisterControls controls, bool state)
        {
            if (!state)
            {
                controls.Visible = false;
                return;
            }
            controls.RWLabel.Visible = false;
            controls.FileValue.Visible = false;
            controls.Description.Visible = true;
            controls.Index.Visible = true;
            if (_info.IsRW)
            {
                controls.Combo.Visible = true;
                controls.Value.Visible = false;
            }
            else
            {
                controls.Combo.Visible = false;
                controls.Value.Visible = true;
            }
        }
    }
}
