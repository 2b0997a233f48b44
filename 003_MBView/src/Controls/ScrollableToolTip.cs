/*
 * Tooltip that shows a long multi-line text as a window of at most _numLines lines, scrolled with
 * the mouse wheel over any control it is attached to. All controls share one line array and one
 * scroll position, set by the last SetToolTip call. Text builds the visible window, with "..."
 * lines marking hidden text above or below. RemoveAll unhooks the wheel handlers and clears this
 * shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace MBView.Controls
{
    public class ScrollableToolTip : ToolTip
    {
        public const int maxLines = 15; 
        private string[] _lines;
        private readonly int _numLines;
        private int _top;
        private readonly Dictionary<Control, string> _tooltips = new Dictionary<Control, string>();

        public ScrollableToolTip(int numLines = maxLines)
        {
            _numLines = numLines;
        }

        public void SetToolTip(Control control, string text)
        {
            // A new text always starts scrolled to the top.
            _lines = text.Split('\n');
            _top = 0;

            // The wheel handler is attached only once per control.
            if (!_tooltips.ContainsKey(control))
            {
                control.MouseWheel += Control_MouseWheel;
                _tooltips.Add(control, Text);
            }
            else _tooltips[control] = text;
            base.SetToolTip(control, Text);
        }

        private void Control_MouseWheel(object sender, MouseEventArgs e)
        {
            if (sender is Control control)
                Scroll(control, -e.Delta * maxLines / 120);
        }

        public void RemoveAll()
        {
            _lines = null;
            _top = 0;
            foreach (Control control in _tooltips.Keys)
            {
                control.MouseWheel -= Control_MouseWheel;
            }
            _tooltips.Clear();
            base.RemoveAll();
        }

        public void Scroll(Control control, int i)
        {
            if (_lines == null) return;

            int oldTop = _top;

            // Clamped so the window never passes the last line: with 20 lines and 15 shown, _top
            // stays within 0..5.
            _top = Utilities.Clamp(_top + i, 0, Math.Max(_lines.Length - _numLines, 0));
            // When the position did not change, the tooltip is not set again.
            if (_top == oldTop) return;

            base.SetToolTip(control, Text);
        }

        public new string Text
        {
            get
            {
                if (_lines == null) return string.Empty;

                var sb = new StringBuilder(_numLines * 2 + 1);
                // For example, with 20 lines, 15 shown and _top 5, last is 20, so a leading "..."
                // is added and no trailing one.
                int last = Math.Min(_lines.Length, _top + _numLines);
                if (_top != 0) sb.Append("...\n");
                for (int i = _top; i < last; i++)
                {
                    sb.Append(_lines[i]).Append('\n');
                }
                if (last != _lines.Length) sb.Append("...\n");
                return sb.ToString();
            }
        }
    }
}
