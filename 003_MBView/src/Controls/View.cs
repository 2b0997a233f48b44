/*
 * Form that builds controls for a page of ControlData and keeps them in step with register values.
 * Each entry's display type selects a control and an updater. The updaters are kept in a list,
 * their register indexes are collected into Addresses, and their write requests go through
 * WriteValue to the delegate given at construction. Update passes each new dictionary of register
 * values to every updater, and Clear removes the controls and updaters so another page can be
 * built. One RegisterInputForm is reused for value entry and disposed when the view closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MBView.Controls.Updaters;
using static ModBusPlusComponent.ModBusPlus;

namespace MBView.Controls
{
    public class View : Form
    {
        #region Private Delegates

        private delegate void UpdateViewDelegate(Dictionary<int, int> values);

        #endregion Private Delegates

        #region Public Delegates

        public delegate void WriteValueDelegate(object sender, WriteSingleEventArgs value);

        #endregion Public Delegates

        #region Protected Fields

        protected WriteValueDelegate _writeValue;
        /// <summary>
        /// One updater per created control; Update and Clear work through this list.
        /// </summary>
        protected List<IControlUpdater> _updaters;
        /// <summary>
        /// Union of the indexes of all current updaters, so a caller can read just the registers
        /// this page uses; Clear empties it.
        /// </summary>
        protected HashSet<int> _addresses;
        /// <summary>
        /// Created on demand by CreateInputForm and reused while it is not disposed.
        /// </summary>
        private RegisterInputForm _inputForm;

        #endregion Protected Fields


        #region Public Properties

        public HashSet<int> Addresses => _addresses;
        #endregion Public Properties

        #region Public Constructors

        public bool DisplayTooltips { get; set; } = true;

        public View(WriteValueDelegate @delegate = null)
        {
            ShowInTaskbar = false;
            _writeValue = @delegate;
            Text = "Графика";
            BackColor = Color.White;
            _updaters = new List<IControlUpdater>();
            _addresses = new HashSet<int>();
            FormClosed += View_FormClosed;
        }

        #endregion Public Constructors

        #region Private Methods

        private void View_FormClosed(object sender, FormClosedEventArgs e)
        {
            _inputForm?.Dispose();
        }

        private IControlUpdater CreateUpdater(ControlData data)
        {
            IControlUpdater res = null;
            // P and B both get a static picture. None and unknown types give null, which
            // OnCreateControls skips.
            switch (data.displayType)
            {
                case ControlData.DisplayType.V:
                    var valText = new ValueText(data);
                    res = new ValueTextUpdater(this, data, valText);
                    break;

                case ControlData.DisplayType.L:
                    var staticText = new StaticText(data);
                    res = new StaticTextUpdater(this, data, staticText);
                    break;

                case ControlData.DisplayType.P:
                case ControlData.DisplayType.B:
                    var pic = new StaticPicture(data);
                    res = new StaticPictureUpdater(this, data, pic);
                    break;

                case ControlData.DisplayType.T:
                    var text = new Text(data);
                    res = new TextUpdater(this, data, text);
                    break;

                case ControlData.DisplayType.G:
                    var animatePicture = new Picture(data);
                    res = new PictureUpdater(this, data, animatePicture);
                    break;

                case ControlData.DisplayType.A:
                    var animateControl = new AnimatedPicture(data);
                    res = new AnimatedPictureUpdater(this, data, animateControl);
                    break;

                case ControlData.DisplayType.Combo:
                    var combo = new ComboBox(data);
                    res = new ComboBoxUpdater(this, data, combo);
                    break;

                case ControlData.DisplayType.Rect:
                    var rect = new Rect(data);
                    res = new RectUpdater(this, data, rect);
                    break;

                case ControlData.DisplayType.None:
                default:
                    break;
            }
            return res;
        }

        protected virtual void OnCreateControls(ControlsPage page)
        {
            foreach (var data in page.Controls)
            {
                // Failures are caught per entry, so one broken control shows an error box and the
                // rest are still created.
                try
                {
                    var control = CreateUpdater(data);
                    if (control != null)
                    {
                        // Updater writes pass through the virtual WriteValue, so subclasses can
                        // intercept them.
                        control.OnWriteValue += WriteValue;
                        _updaters.Add(control);
                        _addresses.UnionWith(control.Indexes);
                        Controls.Add(control.Control);
                    }
                }
                catch (Exception ex)
                {
                    new ErrorMessageBox(new Exception($"Error Occured during creating of control with name \"{data.name}\"",ex)).Show();
                }
            }
        }

        #endregion Private Methods

        #region Public Methods

        public void CreateControls(ControlsPage page)
        {
            SuspendLayout();
            // Scaling uses a 6 x 13 font base; PerformAutoScale after ResumeLayout applies it to
            // the new controls at the fixed 800 x 480 client size.
            AutoScaleDimensions = new SizeF( 6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 480);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            OnCreateControls(page);
            ResumeLayout(false);
            PerformAutoScale();
            PerformLayout();
        }

        public void Update(Dictionary<int, int> data)
        {
            // Null data is ignored.
            if (data == null) return;
            foreach (var updater in _updaters)
            {
                // A missing address throws UpdaterKeyError, which is swallowed per updater so the
                // remaining updaters still update.
                try
                {
                    updater.Update(data);
                }
                catch (UpdaterKeyError)
                {
                }
            }
        }

        public void CreateInputForm(int current, ControlData data, RegisterInputForm.InputType type)
        {
            // A new form is made when none exists or the last one was disposed by Cancel or a
            // password commit. The ValueChanged handler is attached once per form and writes Value
            // to the form's write address.
            if (_inputForm == null || _inputForm.IsDisposed)
            {
                _inputForm = new RegisterInputForm();
                _inputForm.ValueChanged +=
                    (o, e) => { WriteValue(o, new WriteSingleEventArgs { Address = _inputForm.Data.writeAddress, Value = _inputForm.Value }); };
            }

            // Shown before SetData, so the Focus calls inside SetData act on a visible control.
            _inputForm.Show();
            _inputForm.SetData(current, data, type);
        }

        public void DoUpdate(Dictionary<int, int> data)
        {
            // The view is shown on its first update, then updated.
            if (!Visible)
                Show();
            Update(data);
        }

        public void Clear()
        {
            // Removes the controls, disposes the updaters and clears the addresses, so that
            // Addresses reflects only the page built next.
            Controls.Clear();
            foreach (var updater in _updaters)
                updater.Dispose();
            _updaters.Clear();
            _addresses.Clear();
        }

        #endregion Public Methods

        #region Protected Methods

        protected virtual void WriteValue(object sender, WriteSingleEventArgs value)
        {
            // Without a delegate, the write is dropped.
            _writeValue?.Invoke(sender, value);
        }

        #endregion Protected Methods
    }
}
