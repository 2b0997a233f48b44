/*
 * Holds the WinForms controls of one register row and puts an edit box and a combo beside the
 * value label. The current IDisplayMode decides how values are shown and turns the user's text
 * into write requests. Clicking the value label swaps in the text box. Return, a combo pick, a
 * click on the file-value label, or losing focus with changed text sends the value through
 * ValueWrite, which raises OnWriteValue for the owner.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MBView.Controls;
using ComboBox = System.Windows.Forms.ComboBox;
using ModBusPlusComponent;

namespace Modbus_Poll_CS
{
    public class RegisterControls
    {
        private IDisplayMode _display;

        /// <summary>
        /// Raised for every write request and every failed write. Its Invoke calls are made without
        /// a null check, so a handler must be attached before the first write.
        /// </summary>
        public EventHandler<ModBusPlus.WriteSingleEventArgs> OnWriteValue;
        private readonly ScrollableToolTip _toolTip;
        private readonly ScrollableToolTip _compareToolTip;

        public bool CanClick { get; set; } = true;

        public RegisterControls(Label valueLbl, Label fileValue)
        {
            Value = valueLbl;
            FileValue = fileValue;

            // Both editors start hidden and are shown only while the user edits.
            Combo = new ComboBox
            {
                Width = 56,
                Visible = false,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            Input = new TextBox
            {
                Width = 56,
                Visible = false,
            };

            // Picking a combo item writes at once. Return in the text box commits and Escape
            // discards the edit. Losing focus also commits, but only if the text changed and is not
            // empty.
            Combo.SelectionChangeCommitted += ComboItemSelected;
            Input.KeyDown += InputCommitWrite;
            Input.LostFocus += OnInputLostFocus;

            // Separate tooltips let the compare text on Description be cleared without touching
            // the value tooltip.
            _toolTip = new ScrollableToolTip(ScrollableToolTip.maxLines)
            {
                InitialDelay = 250
            };
            _compareToolTip = new ScrollableToolTip(ScrollableToolTip.maxLines)
            {
                InitialDelay = 250
            };

            Value.Click += ActivateInput;
            FileValue.Click += OnFileValueClick;
        }

        private void OnFileValueClick(object? sender, EventArgs e)
        {
            // Writes back the value shown in the file column, so that column acts as a one-click
            // restore.
            ValueWrite(FileValue.Text);
        }

        public bool ClearOnClick { get; set; } = false;
        public Label RWLabel { get; set; }
        public Label Index { get; set; }
        public Label Value { get; set; }
        public Label FileValue { get; set; }
        public Label Description { get; set; }
        public ComboBox Combo { get; set; }
        public TextBox Input { get; set; }

        public string ToolTip
        {
            set
            {
                // Null removes every tip this tooltip holds, on both Value and Combo.
                if (value == null)
                {
                    _toolTip.RemoveAll();
                    return;
                }

                _toolTip.SetToolTip(Value, value);
                _toolTip.SetToolTip(Combo, value);
            }
        }

        public string CompareToolTip
        {
            set
            {
                if (value == null)
                {
                    _compareToolTip.RemoveAll();
                    return;
                }

                _compareToolTip.SetToolTip(Description, value);
            }
        }
        
        

        private void ComboItemSelected(object? sender, EventArgs e)
        {
            // The selected item is passed as text, so the display mode parses it just as it parses
            // typed input.
            ValueWrite((string)Combo.SelectedItem);
        }

        private void InputCommitWrite(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                var text = Input.Text;
                // Cleared before writing so that LostFocus, raised when the box is hidden, finds
                // empty text and does not write a second time.
                Input.Text = "";
                
                ValueWrite(text);

                e.Handled = true;
                // Stops Return from reaching the text box as a key press.
                e.SuppressKeyPress = true;

                DeactivateInput(sender, e);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                // Cleared so that LostFocus, raised when the box is hidden, discards the edit.
                Input.Text = "";
                DeactivateInput(sender, e);
            }
        }

        public void ActivateInput(object? sender, EventArgs e)
        {
            // Display modes set CanClick, so a read-only mode can block editing.
            if (!CanClick)
                return;
            
            if (ClearOnClick)
            {
                Input.Text = "";
            }
            else
            {
                Input.Text = Value.Text;
            }
            
            Input.Visible = true;
            Value.Visible = false;
            // Focus moves to the box so typing goes there and a later click elsewhere raises
            // LostFocus.
            Input.Focus();
        }

        private void OnInputLostFocus(object? sender, EventArgs e)
        {
            // Skips unchanged or empty text: with Value "12", leaving the box with "12" or ""
            // writes nothing and only restores the label.
            if (Input.Text != Value.Text && !string.IsNullOrEmpty(Input.Text))
            {
                ValueWrite(Input.Text);
            }

            DeactivateInput(sender, e);
        }

        public void DeactivateInput(object? sender, EventArgs e)
        {
            Input.Visible = false;
            Value.Visible = true;
        }

        public bool Visible
        {
            // RWLabel, Index and Description are not created here, so the owner must assign them
            // before this setter runs.
            set
            {
                RWLabel.Visible = value;
                Index.Visible = value;
                Value.Visible = value;
                FileValue.Visible = value;
                Description.Visible = value;
                Combo.Visible = value;
                Input.Visible = value;
            }
        }

        public IDisplayMode Display
        {
            get => _display;
            set
            {
                // Apply runs on the value just assigned, so null cannot be assigned.
                _display = value;
                _display.Apply(this);
            }
        }

        public IControlsLayout Layout
        {
            set => value.ApplyLayout(this);
        }
        
        public void ValueRead(int value)
        {
            Display?.ValueRead(this, value);
        }
        
        public void ValueWrite(string value)
        {
            try
            {
                // With no display mode, args is null and nothing is raised.
                var args = Display?.ValueWrite(this, value);
                if (args != null)
                {
                    OnWriteValue.Invoke(this, args);
                }
            }
            catch (Exception e)
            {
                // A failed parse or conversion reaches the owner as an event whose Error holds the
                // message and whose other fields are unset.
                OnWriteValue.Invoke(this, new ModBusPlus.WriteSingleEventArgs()
                {
                    Error = e.Message,
                });
                
                Console.WriteLine("Error accured during write to " + Index.Text);
                Console.WriteLine(e);
            }
        }

        public void Blank()
        {
            Display.Blank(this);
        }

        
        public void Destroy()
        {
            // Detaches the Combo and KeyDown handlers wired in the constructor.
            Combo.SelectionChangeCommitted -= ComboItemSelected;
            Input.KeyDown -= InputCommitWrite;
        }
    }
}
