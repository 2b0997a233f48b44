/*
 * Label whose text is set once from its only state; any other number of states throws.
 */
using System;
using System.Windows.Forms;

namespace MBView.Controls
{
    public class StaticText: BaseText {
        public StaticText(ControlData data): base(data) {
            if (_data.states.Length != 1) {
                throw new ArgumentException("Static text expects 1 state");
            }
            Text = _data.states[0].text;
        }
    }
}
