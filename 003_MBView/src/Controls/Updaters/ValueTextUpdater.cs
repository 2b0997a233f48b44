/*
 * Shows a numeric register value as text and, for writable registers, lets the user type a new
 * one. A hidden TextBox with the label's position, size, font and alignment is added to the view.
 * Clicking the label swaps the label for the editor, and Enter, Escape or losing focus swaps them
 * back. On Enter the typed number is scaled by the display type's decimal factor and raised as an
 * overwrite through the base write event.
 */
using System;
using System.Windows.Forms;
using static ModBusPlusComponent.ModBusPlus;

namespace MBView.Controls.Updaters
{
    public class ValueTextUpdater : AStatefulControlUpdater
    {
        /// <summary>
        /// Stays null when the write mode is None, and EnableInput then does nothing.
        /// </summary>
        private TextBox _input;
        /// <summary>
        /// While this is true, OnSetVisibility keeps the label hidden so it cannot appear over the
        /// editor.
        /// </summary>
        private bool _isInput = false;

        private HorizontalAlignment GetHorizontalAlignment(ControlData.Alignment alignment)
        {
            switch (alignment)
            {
                case ControlData.Alignment.Left: return HorizontalAlignment.Left;
                case ControlData.Alignment.Center: return HorizontalAlignment.Center;
                case ControlData.Alignment.Right: return HorizontalAlignment.Right;
                default: return HorizontalAlignment.Left;
            }
        }

        public ValueTextUpdater(View view, ControlData data, ValueText text) : base(view, data, text)
        {
            if (data.writeMode != ControlData.WriteMode.None)
            {
                _input = new TextBox()
                {
                    Location = new System.Drawing.Point(data.left, data.top),
                    Size = new System.Drawing.Size(data.width, data.height),
                    Visible = false,
                    Font = new System.Drawing.Font(data.fontFamily, data.fontSize),
                    TextAlign = GetHorizontalAlignment(data.alignment)
                };
                // The editor is added to the view's own control collection, at the label's
                // coordinates.
                _view.Controls.Add(_input);
                _input.KeyDown += HandleInput;
                _input.LostFocus += InputLostFocus;
            }
        }

        private void EnableInput(object sender, EventArgs e)
        {
            if (_input == null) return;
            Text.Visible = false;
            _isInput = true;
            // Cleared on every open, so each edit starts from empty text rather than from the
            // earlier entry.
            _input.Clear();
            _input.Visible = true;
            _input.Focus();
        }

        private void DisableInput()
        {
            _input.Visible = false;
            _isInput = false;
            // The label comes back only while its visibility bit allows it.
            Text.Visible = _isVisible;
        }

        /// <summary>
        /// The factor matches the digit after the letter of the display type. For example, typing
        /// 12.5 for a U1 register gives 12.5 * 10 = 125.
        /// </summary>
        private int GetIntegerMul(ControlData.ValueDisplayType type)
        {
            switch (type)
            {
                case ControlData.ValueDisplayType.U0: return 1;
                case ControlData.ValueDisplayType.U1: return 10;
                case ControlData.ValueDisplayType.U2: return 100;
                case ControlData.ValueDisplayType.U3: return 1000;
                case ControlData.ValueDisplayType.S0: return 1;
                case ControlData.ValueDisplayType.S1: return 10;
                case ControlData.ValueDisplayType.S2: return 100;
                case ControlData.ValueDisplayType.S3: return 1000;
                default: return 1;
            }
        }

        private void HandleInput(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // The editor is closed before parsing, so text that fails to parse closes it
                // without writing anything.
                DisableInput();
                // Parsing uses the current culture; swapping '.' for ',' lets a dot act as the
                // decimal separator where the culture expects a comma.
                if (float.TryParse(_input.Text.Replace('.', ','), out var newValue))
                {
                    // The cast truncates toward zero. For example, 1.27 with U1 gives 12.7, which
                    // is written as 12.
                    var value = (int)(newValue * GetIntegerMul(_data.valueDisplayType));
                    Write(WriteMode.Overwrite, value);
                }

                // Marks the Enter key as handled so the key press is not passed on after the
                // write.
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                DisableInput();
            }
        }

        private void InputLostFocus(object sender, EventArgs e)
        {
            DisableInput();
        }

        /// <summary>
        /// The base constructor calls this before _input is assigned, which is why EnableInput
        /// checks for null at click time. Password registers keep the base handler for their write
        /// mode, and all other registers get the inline editor whatever their mode.
        /// </summary>
        protected override EventHandler GetEventHandler(ControlData.WriteMode mode)
        {
            if (_data.regInfo == null || !_data.regInfo.IsPassword)
            {
                return EnableInput;
            }
            return base.GetEventHandler(mode);
        }

        public ValueText Text => _control as ValueText;

        protected override void OnSetVisibility(bool state)
        {
            Text.Visible = state && !_isInput;
        }

        protected override void OnValueUpdated(int value)
        {
            Text.SetValue(value);
        }

        public override void Dispose()
        {
            // The editor's handlers are attached only by this subclass, so they are removed here:
            // a detached editor that loses the focus later must not reach a disposed updater.
            if (_input != null)
            {
                _input.KeyDown -= HandleInput;
                _input.LostFocus -= InputLostFocus;
            }
            base.Dispose();
        }
    }
}
