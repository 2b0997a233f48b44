/*
 * Arranges a register row for a plain data value: hides the combo, file value and access label,
 * and shows the index, an 80-wide value label and a description in default colors.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Modbus_Poll_CS
{
    class DataLayout : IControlsLayout
    {
        public static readonly IControlsLayout Layout = new DataLayout();
        private const int width = 80;
        private const int offset = 4;
        public void ApplyLayout(RegisterControls controls)
        {
            controls.RWLabel.Visible = false;
            controls.Combo.Visible = false;
            controls.FileValue.Visible = false;
            controls.Index.Visible = true;
            controls.Input.Width = width;
            controls.Value.Visible = true;
            controls.Value.Width = width;
            controls.Value.ForeColor = SystemColors.ControlText;
            controls.Value.TextAlign = ContentAlignment.MiddleLeft;
            controls.Description.Visible = true;
            controls.Description.ForeColor = SystemColors.ControlText;
            // This runs after Value.Width is set, so the description starts 4 pixels past the
            // widened value.
            controls.Description.Left = controls.Value.Right + offset;
        }
    }
}
