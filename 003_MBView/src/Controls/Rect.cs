/*
 * Draws a filled rectangle with a border whose thickness is the definition's font size, truncated
 * to whole pixels.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MBView.Controls
{
    public class Rect : Control
    {
        protected readonly ControlData _data;

        private readonly int _lineWidth;

        public Rect(ControlData data)
        {
            _data = data;
            Location = new Point(data.left, data.top);
            Size = new Size(data.width, data.height);
            ForeColor = Colors.ColorFromString(data.foreColor, Color.Black);
            BackColor = Colors.ColorFromString(data.backColor, Color.White);
            _lineWidth = (int) data.fontSize;
        }

        /// <summary>
        /// Fills the whole area in the fore colour, then fills the inset interior in the back
        /// colour, which leaves a frame; 100×50 with a line width of 3 fills 94×44 at (3,3).
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (var brush = new SolidBrush(ForeColor))
            {
                g.FillRectangle(brush, 0, 0, Width, Height);
                brush.Color = BackColor;
                g.FillRectangle(brush, _lineWidth, _lineWidth, Width - _lineWidth * 2, Height - _lineWidth * 2);
            }
        }
    }
}
