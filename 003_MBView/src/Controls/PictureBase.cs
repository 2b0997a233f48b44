/*
 * Common base for the picture controls: it places and sizes the box from the control definition,
 * stretches images to fit, sets the back colour and keeps the definition for subclasses.
 */
using System.Windows.Forms;

namespace MBView.Controls {
    public class PictureBase : PictureBox {
        protected readonly ControlData _data;

        public PictureBase(ControlData data) {
            _data = data;
            Location = new System.Drawing.Point(data.left, data.top);
            Size = new System.Drawing.Size(data.width, data.height);
            SizeMode = PictureBoxSizeMode.StretchImage;
            BackColor = Colors.ColorFromString(data.backColor, System.Drawing.Color.White);
        }
    }
}
