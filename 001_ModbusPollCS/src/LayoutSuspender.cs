/*
 * Suspends a form's layout when created and resumes it on Dispose, batching changes made inside a
 * using block.
 */
using System;
using System.Windows.Forms;

namespace Modbus_Poll_CS
{
    public class LayoutSuspender : IDisposable
    {
        private readonly Form _form;
        public LayoutSuspender(Form form)
        {
            _form = form;
            _form.SuspendLayout(); 
        }

        public void Dispose()
        {
            _form.ResumeLayout();
        }
    }
}
