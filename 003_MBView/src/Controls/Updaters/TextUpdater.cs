/*
 * Drives a Text control from the registers: the visibility bit shows or hides it, and each
 * monitored value picks the displayed text through SetState.
 */
namespace MBView.Controls.Updaters
{
    public class TextUpdater : AStatefulControlUpdater
    {
        public TextUpdater(View view, ControlData data, Controls.Text text) : base(view, data, text)
        {
        }

        public Controls.Text Text => _control as Controls.Text;

        protected override void OnSetVisibility(bool state)
        {
            _control.Visible = state;
        }

        protected override void OnValueUpdated(int value)
        {
            Text.SetState(value);
        }
    }
}
