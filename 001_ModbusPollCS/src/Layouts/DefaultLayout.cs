/*
 * Basic register row layout: turns the whole group invisible, then re-shows only value and index,
 * right-aligned in a 56-pixel value box with default control colours.
 */
using System.Drawing;

namespace Modbus_Poll_CS.Layouts {
    class DefaultLayout : IControlsLayout {
        private const int width = 56;
        private const int offset = 4;

        public static readonly IControlsLayout Layout = new DefaultLayout();
        
        public void ApplyLayout(RegisterControls controls) {
            controls.Visible = false;
            controls.Value.Visible = true;
            controls.Index.Visible = true;
            controls.Value.ForeColor = SystemColors.ControlText;
            controls.Value.TextAlign = ContentAlignment.MiddleRight;
            controls.Value.Width = width;
            // Placed after the width is set so Right already reflects the 56-pixel box.
            controls.Description.Left =  controls.Value.Right + offset;
            controls.Value.BackColor = SystemColors.Control;
        }
    }
}
