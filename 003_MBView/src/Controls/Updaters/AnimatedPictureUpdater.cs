/*
 * Updater for an animated picture. Visibility goes straight to the control, and each value update
 * advances the picture one frame, whatever the value.
 */
namespace MBView.Controls.Updaters
{
    public class AnimatedPictureUpdater : AStatefulControlUpdater
    {
        public AnimatedPictureUpdater(View view, ControlData data, AnimatedPicture control) : base(view, data, control)
        {
        }

        public AnimatedPicture Picture => (_control as AnimatedPicture);

        protected override void OnSetVisibility(bool state)
        {
            _control.Visible = state;
        }

        protected override void OnValueUpdated(int value)
        {
            Picture.NextState();
        }
    }
}
