/*
 * Drives a Picture control from the registers: the visibility bit shows or hides it, and each
 * monitored value picks its state through SetState.
 */
using System.Windows.Forms;

namespace MBView.Controls.Updaters
{
    public class PictureUpdater : AStatefulControlUpdater
    {
        public PictureUpdater(View view, ControlData data, Picture control) : base(view, data, control)
        {
        }

        private Picture Picture => _control as Picture;

        protected override void OnSetVisibility(bool state)
        {
            _control.Visible = state;
        }

        protected override void OnValueUpdated(int value)
        {
            Picture.SetState(value);
        }
    }
}
