/*
 * Layout for binary-shown rows: hides the read/write label, file value and combo, shows value,
 * description and index in default text colour, and widens the value and input boxes to 130
 * pixels.
 */
using System.Drawing;

namespace Modbus_Poll_CS.Layouts {
    class BinaryLayout : IControlsLayout {
        private const int width = 80;
        private const int offset = 4;
        private const int binWidth = 130;

        public static readonly IControlsLayout Layout = new BinaryLayout();
        
        public void ApplyLayout(RegisterControls controls) {
            controls.RWLabel.Visible = false;
            controls.FileValue.Visible = false;
            controls.Value.Visible = true;
            controls.Combo.Visible = false;
            controls.Description.Visible = true;
            controls.Index.Visible = true;
            
            controls.Value.Width = binWidth;
            controls.Input.Width = binWidth;
            controls.Value.ForeColor = SystemColors.ControlText;
            controls.Description.ForeColor = SystemColors.ControlText;
            controls.Value.TextAlign = ContentAlignment.MiddleRight;
            // Must follow the width change, because Right is Left plus the new Width, so the
            // description starts 4 pixels past the widened value box.
            controls.Description.Left =  controls.Value.Right + offset;
        }
    }
}
