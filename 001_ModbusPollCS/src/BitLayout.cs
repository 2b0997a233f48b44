/*
 * Arranges a register row for a bit: hides the file value, access label and value text, and shows
 * a 70-wide combo, the description and the index.
 */
using System.Windows.Forms;
using MBView;
namespace Modbus_Poll_CS
{
    class BitLayout : IControlsLayout
    {
        private const int width = 70;
        private const int offset = 4;
        public static readonly IControlsLayout Layout = new BitLayout();
        public void ApplyLayout(RegisterControls controls)
        {
            controls.FileValue.Visible = false;
            controls.RWLabel.Visible = false;
            controls.Value.Visible = false;
            controls.Index.Visible = false;
            controls.Combo.Visible = true;
            controls.Combo.Width = width;
            controls.Description.Visible = true;
            // This runs after the combo width is set, so Right already reflects the new width.
            controls.Description.Left = controls.Combo.Right + offset;
            controls.Index.Visible = true;
        }
    }
}
