/*
 * Hides a register row entirely by switching off the whole control group.
 */
namespace Modbus_Poll_CS.Layouts {
    public class HiddenLayout : IControlsLayout {
        public static readonly IControlsLayout Layout = new HiddenLayout();

        public void ApplyLayout(RegisterControls controls) {
            controls.Visible = false;
        }
    }
}
