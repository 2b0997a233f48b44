/*
 * Sets up a Label from a control definition: its position, minimum size, alignment, font and
 * colours, with black and white passed as the colour defaults; text subclasses then fill in the
 * text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MBView.Controls {
    public class BaseText: Label {

        protected readonly ControlData _data;

        /// <summary>
        /// Left, and any alignment not listed, gives middle-left.
        /// </summary>
        private ContentAlignment ConvertAlignment(ControlData.Alignment alignment) {
            switch (alignment) {
                case ControlData.Alignment.Left: return ContentAlignment.MiddleLeft;
                case ControlData.Alignment.Center: return ContentAlignment.MiddleCenter;
                case ControlData.Alignment.Right: return ContentAlignment.MiddleRight;
            }
            return ContentAlignment.MiddleLeft;
        }


        public BaseText(ControlData data){
            _data = data;
            Location = new Point(data.left, data.top);
            MinimumSize = new Size(data.width, data.height);
            TextAlign = ConvertAlignment(data.alignment);

            // Because MinimumSize is set, AutoSize lets the label grow to fit its text but never
            // shrink below the configured width and height.
            AutoSize = true;
            Font = new Font(data.fontFamily, data.fontSize);
            ForeColor = Colors.ColorFromString(data.foreColor, Color.Black);
            BackColor = Colors.ColorFromString(data.backColor, Color.White);
        }
    }
}
