/*
 * Suspends a control's layout on creation and resumes it on Dispose, so a using block resumes
 * layout even when an exception escapes.
 */
using System;
using System.Windows.Forms;

namespace MBView
{
    public sealed class LayoutSuspender : IDisposable
    {
        private readonly Control _control;

        public LayoutSuspender(Control c)
        {
            _control = c;
            _control.SuspendLayout();
        }

        public void Dispose()
        {
            _control.ResumeLayout();
        }
    }
}
