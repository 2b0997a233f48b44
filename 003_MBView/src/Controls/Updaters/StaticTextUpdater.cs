/*
 * Shows fixed text that is tied to the registers only through visibility: the bit shows or hides
 * it, and monitored values leave it unchanged.
 */
namespace MBView.Controls.Updaters
{
    public class StaticTextUpdater : AStatefulControlUpdater
    {
        public StaticTextUpdater(View view, ControlData data, Controls.StaticText text) : base(view, data, text)
        {
        }

        public StaticText Text => _control as StaticText;

        protected override void OnSetVisibility(bool state)
        {
            _control.Visible = state;
        }

        protected override void OnValueUpdated(int value)
        {
        }
    }
}
