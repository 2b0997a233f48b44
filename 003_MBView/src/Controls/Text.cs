/*
 * Label that shows the text of the state whose value matches the argument to SetState.
 */
using System.Linq;
using System.Windows.Forms;

namespace MBView.Controls
{
    public class Text: BaseText {

        public Text(ControlData data): base(data) {}

        public void SetState(int i) {
            // The first matching state is used; if none matches, the label shows a fallback text
            // containing the number.
            var state = _data.states.FirstOrDefault(s => s.value == i);
            if (state == null) {
                Text = $"Состояние {i}";
                Visible = true;
                return;
            }
            // Empty state text hides the label; with T1 the value is put in front, so 3 with "Run"
            // shows "3. Run".
            if (state.text != "")
            {
                Text = _data.valueDisplayType == ControlData.ValueDisplayType.T1 ? $"{i}. {state.text}" : state.text;
                ForeColor = state.textColor;
                Visible = true;
            }
            else
            {
                Visible = false;
            }
        }
    }
}
