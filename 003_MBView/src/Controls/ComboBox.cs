/*
 * Shows a control's states as a drop-down list that cannot be typed into, and selects the item
 * whose state value matches the value passed to SetState.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MBView.Controls
{
    public class ComboBox: System.Windows.Forms.ComboBox
    {

        protected readonly ControlData _data;
        protected readonly string[] _items;
        private readonly Dictionary<int, int> _valueToStateIndex;

        public ComboBox(ControlData data)
        {
            _data = data;
            Location = new System.Drawing.Point(data.left, data.top);
            Size = new System.Drawing.Size(data.width, data.height);
            DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            Font = new System.Drawing.Font(data.fontFamily, data.fontSize);
            // With T1 each item reads "value.text", so value 3 with text "Run" gives "3.Run"; any
            // other type shows the text alone.
            _items = data.valueDisplayType == ControlData.ValueDisplayType.T1 ? data.states
                .Select(s => $"{s.value}.{s.text}").ToArray() : data.states
                .Select(s => s.text).ToArray();
            Items.AddRange(_items);
            _valueToStateIndex = new Dictionary<int, int>();
            var i = 0;
            // Maps each state value to its item position; if two states share a value, the later
            // one wins.
            foreach (var state in _data.states) {
                _valueToStateIndex[state.value] = i++;
            }
        }

        public void SetState(int value)
        {
            // A value with no state clears the selection, even while the list is open.
            if (!_valueToStateIndex.TryGetValue(value, out var i)) {
                SelectedIndex = -1;
                return;
            }
            if (this.SelectedIndex != i) {
                // While the user has the list dropped down, the selection is left unchanged; a
                // later call applies it.
                if (DroppedDown) {
                    return;
                }
                this.SelectedIndex = i;
            }
        }
    }
}
