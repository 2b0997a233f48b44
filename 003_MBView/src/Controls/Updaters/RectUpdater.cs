/*
 * Shows a Rect and otherwise ignores register data. Both hooks are empty, so the constructor has
 * to make the rectangle visible itself.
 */
using System.Windows.Forms;

namespace MBView.Controls.Updaters
{
    public class RectUpdater : AStatefulControlUpdater
    {
        public RectUpdater(View view, ControlData data, Rect rect) : base(view, data, rect)
        {
            rect.Visible = true;
        }

        protected override void OnSetVisibility(bool state)
        {
        }

        protected override void OnValueUpdated(int value)
        {
        }
    }
}
