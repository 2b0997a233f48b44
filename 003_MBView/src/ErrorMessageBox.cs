/*
 * Builds error text from an exception or a plain string and shows it in a message box with the
 * chosen buttons.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace MBView
{
    public class ErrorMessageBox
    {
        private readonly string _message;
        private readonly MessageBoxButtons _buttons;
        /// <summary>
        /// Appended after the main text on its own line, so an empty value still adds a trailing
        /// newline.
        /// </summary>
        public string Message { get; set; } = string.Empty;

        public ErrorMessageBox(Exception exception, MessageBoxButtons buttons = MessageBoxButtons.OK, bool extended = false)
        {
            _buttons = buttons;
            // Extended mode uses ToString, which includes the exception type, the stack trace and
            // the inner exceptions.
            if (extended)
            {
                _message = exception.ToString();
                return;
            }

            StringBuilder exceptionMessageBuilder = new StringBuilder(exception.Message);
            Exception innerException = exception;
            // Each inner message goes on a new tab-indented line, e.g. "Load failed\n\tFile
            // missing".
            while (innerException.InnerException != null)
            {
                innerException = innerException.InnerException;
                exceptionMessageBuilder.Append("\n\t").Append(innerException.Message);
            }

            _message = exceptionMessageBuilder.ToString();
        }

        public ErrorMessageBox(string message, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            _message = message;
            _buttons = buttons;
        }

        public DialogResult Show(string caption = null)
        {
            return MessageBox.Show(_message + "\n" + Message, caption ?? "Error", _buttons);
        }
    }
}
