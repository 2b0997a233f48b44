/*
 * Dialog that asks the user for one register value, either as a typed integer (Analog) or as a
 * choice from a list (Digital). SetData must be called before each use: it records the
 * ControlData, fills the description and register labels, shows the matching input control and
 * resets Value. CommitInput runs on the commit button or on Enter in either input. It turns the
 * input into Value and raises ValueChanged; bad or missing input returns without raising the
 * event. Cancel disposes the form, and so does a commit for a password register.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace MBView.Controls
{
    public class RegisterInputForm : Form
    {
        #region Private Fields

        private Button commitBtn;
        private Button cancelBtn;
        private System.Windows.Forms.ComboBox _combo;
        private Label _description;
        private Label _regIndex;
        /// <summary>
        /// Set by SetData; CommitInput reads its states and regInfo.
        /// </summary>
        private ControlData _data;
        private TextBox _analogInput;
        private InputType _inputType;

        #endregion Private Fields

        #region Public Enums

        public enum InputType
        {
            Analog,
            Digital
        }

        #endregion Public Enums

        #region Public Properties

        /// <summary>
        /// Result of the last successful commit; SetData resets it to 0.
        /// </summary>
        public int Value { get; private set; }

        public ControlData Data => _data;

        #endregion Public Properties

        #region Public Constructors

        public RegisterInputForm()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            // DropDownList limits the choice to the listed items.
            _combo.DropDownStyle = ComboBoxStyle.DropDownList;
            _combo.KeyPress += OnKeyPress;
            _analogInput.KeyPress += OnKeyPress;
        }
        #endregion Public Constructors

        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter arrives as '\r', which has the same number as Keys.Return; other keys pass
            // through unchanged.
            var key = (Keys) e.KeyChar;
            switch (key)
            {
                case Keys.Return:
                {
                    CommitInput();
                    break;
                }
            }
        }

        public event EventHandler ValueChanged;

        public void SetData(int current, ControlData data, InputType type)
        {
            _data = data;
            _inputType = type;
            var states = data.states;
            switch (type)
            {
                case InputType.Analog:
                    // The range is shown after the description unless the range is empty or the
                    // register is a password; with no regInfo the label is empty.
                    _description.Text = data.regInfo == null
                        ? string.Empty
                        : string.IsNullOrEmpty(data.regInfo.Range) || data.regInfo.IsPassword
                            ? data.regInfo.Description
                            : $"{data.regInfo.Description} ({data.regInfo.Range})";
                    _analogInput.Visible = true;
                    // Cleared on every call, so the text box never shows the current value.
                    _analogInput.Text = "";
                    _combo.Visible = false;
                    _analogInput.Focus();
                    break;
                case InputType.Digital:
                    _combo.Items.Clear();
                    // Items come from the states, formatted as "value. text", when any state has
                    // text; otherwise they come from the comma-separated range text.
                    if (states != null && states.Any((s) => !string.IsNullOrEmpty(s.text)))
                    {
                        _combo.Items.AddRange(states.Select((s) => $"{s.value}. {s.text}").ToArray());
                    }
                    else if (data.regInfo != null && data.regInfo.HasRange)
                    {
                        _combo.Items.AddRange(data.regInfo.Range.Split(','));
                    }

                    // The preselected item is the one whose state value equals the current value,
                    // or none (-1). This assumes the combo items line up with the states; without
                    // states nothing is preselected.
                    _combo.SelectedIndex = states == null ? -1 : Array.FindIndex(states, (s) => s.value == current);
                    _description.Text = data.regInfo?.Description ?? string.Empty;
                    
                    _combo.Visible = true;
                    _analogInput.Visible = false;
                    _combo.Focus();
                    break;
            }

            _regIndex.Text = $"Рег.{data.writeAddress}";
            // The access level is appended only for read/write registers whose access is not Any.
            if (data.regInfo != null && data.regInfo.IsRW && data.regInfo.Access != AccessLevel.Any)
                _regIndex.Text += $"   ({Utilities.AccessLevelToString(data.regInfo.Access)})";

            Value = 0;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegisterInputForm));
            this._combo = new System.Windows.Forms.ComboBox();
            this.commitBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this._description = new System.Windows.Forms.Label();
            this._regIndex = new System.Windows.Forms.Label();
            this._analogInput = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _combo
            // 
            this._combo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._combo.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._combo.FormattingEnabled = true;
            this._combo.Location = new System.Drawing.Point(16, 60);
            this._combo.MaxDropDownItems = 5;
            this._combo.Name = "_combo";
            this._combo.Size = new System.Drawing.Size(492, 38);
            this._combo.TabIndex = 0;
            // 
            // commitBtn
            // 
            this.commitBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.commitBtn.Location = new System.Drawing.Point(50, 112);
            this.commitBtn.Name = "commitBtn";
            this.commitBtn.Size = new System.Drawing.Size(125, 36);
            this.commitBtn.TabIndex = 1;
            this.commitBtn.Text = "Записать";
            this.commitBtn.UseVisualStyleBackColor = true;
            this.commitBtn.Click += new System.EventHandler(this.CommitClick);
            // 
            // cancelBtn
            // 
            this.cancelBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cancelBtn.Location = new System.Drawing.Point(336, 112);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(125, 36);
            this.cancelBtn.TabIndex = 2;
            this.cancelBtn.Text = "Отмена";
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.CancelClick);
            // 
            // _description
            // 
            this._description.AutoSize = true;
            this._description.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._description.Location = new System.Drawing.Point(12, 32);
            this._description.Name = "_description";
            this._description.Size = new System.Drawing.Size(70, 26);
            this._description.TabIndex = 3;
            this._description.Text = "label1";
            // 
            // _regIndex
            // 
            this._regIndex.AutoSize = true;
            this._regIndex.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._regIndex.Location = new System.Drawing.Point(12, 3);
            this._regIndex.Name = "_regIndex";
            this._regIndex.Size = new System.Drawing.Size(70, 26);
            this._regIndex.TabIndex = 4;
            this._regIndex.Text = "label1";
            // 
            // _analogInput
            // 
            this._analogInput.Font = new System.Drawing.Font("Microsoft Sans Serif", 13.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._analogInput.Location = new System.Drawing.Point(16, 64);
            this._analogInput.Name = "_analogInput";
            this._analogInput.Size = new System.Drawing.Size(492, 32);
            this._analogInput.TabIndex = 5;
            // 
            // RegisterInputForm
            // 
            this.ClientSize = new System.Drawing.Size(520, 160);
            this.Controls.Add(this._analogInput);
            this.Controls.Add(this._regIndex);
            this.Controls.Add(this._description);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.commitBtn);
            this.Controls.Add(this._combo);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "RegisterInputForm";
            this.Text = "Запись в регистр";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void CommitClick(object sender, EventArgs e)
        {
            CommitInput();
        }

        private void CommitInput()
        {
            switch (_inputType)
            {
                
                case InputType.Analog:
                {
                    // A non-integer entry clears the box and leaves both Value and the event
                    // untouched, so the user can type again.
                    if (int.TryParse(_analogInput.Text, out var res))
                    {
                        Value = res;
                    }
                    else
                    {
                        _analogInput.Text = string.Empty;
                        return;
                    }
                    break;
                }
                case InputType.Digital:
                {
                    var index = _combo.SelectedIndex;
                    // With nothing selected, the commit does nothing.
                    if (index == -1) return;
                    // The list index maps back to a state, so items taken from the range text
                    // still rely on states being in the same order; without states the value is
                    // the number before the ':' of the range item.
                    Value = _data.states != null ? _data.states[index].value : int.Parse(((string)_combo.Items[index]).Split(':')[0]);
                    break;
                }
            }
            ValueChanged(this, EventArgs.Empty);
            // Password registers close the form after one commit; other forms stay open for
            // further writes.
            if (_data.regInfo != null && _data.regInfo.IsPassword) Dispose();
        }

        private void CancelClick(object sender, EventArgs e)
        {
            // The form is disposed rather than hidden; View.CreateInputForm builds a new one when
            // it finds this one disposed.
            Dispose();
        }
    }
}
