/*
 * Shows a fixed picture whose visibility follows the visibility bit; monitored values are ignored,
 * so the image never changes state.
 */
using System.Windows.Forms;

namespace MBView.Controls.Updaters
{
    public class StaticPictureUpdater : AStatefulControlUpdater
    {
        public StaticPictureUpdater(View view, ControlData data, Control control) : base(view, data, control)
        {
        }

        protected override void OnSetVisibility(bool state)
        {
            _control.Visible = state;
        }

        protected override void OnValueUpdated(int value)
        {
        }
    }
}
