/*
 * Modal dialog that writes a set of register values to one slave device on a background thread and
 * shows progress. Showing the form starts the thread. Each value is written in turn, followed by
 * the configured pause, and the pass stops early when a cancel is signalled by the button or by
 * closing the form. The outcome comes back through DialogResult, OK on success or Cancel on error
 * or cancel, and through Error.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LinqExtensions;
using ModBusPlusComponent;

namespace Modbus_Poll_CS
{
    public class UploadForm : Form
    {
        private readonly Dictionary<BitAddress, int> _values;
        private readonly ModBusPlus _mb;
        private readonly byte _slaveId;
        private readonly int _delay;
        private Exception _error;
        private Thread _thread;
        private System.ComponentModel.IContainer components = null;
        private ProgressBar progressBar;
        private Button cancelBtn;
        private Label countLabel;
        /// <summary>
        /// Set by the cancel button or by closing the form; the worker polls it without blocking
        /// after each write.
        /// </summary>
        private ManualResetEvent _cancel = new ManualResetEvent(false);
        
        public UploadForm(byte slaveId, ModBusPlus mb, Dictionary<BitAddress, int> values, int delay)
        {
            _slaveId = slaveId;
            _mb = mb;
            _values = values;
            _delay = delay;
            InitializeComponent();

            countLabel.Text = $"Найдено регистров: {_values.Count}";

            this.Shown += StartUpload;
            FormClosing += UploadForm_FormClosing;
        }

        public Exception Error => _error;

        private void UpdateProgressBar(int value)
        {
            if (progressBar.InvokeRequired)
            {
                // The worker thread cannot touch the control, so the call is sent to the UI
                // thread.
                progressBar.Invoke(new Action<int>(UpdateProgressBar), value);
            }
            else
            {
                progressBar.Value = value;
            }
        }

        /// <summary>
        /// Starting on Shown rather than in the constructor means the window exists when the worker
        /// first calls Invoke.
        /// </summary>
        private void StartUpload(object sender, EventArgs e)
        {
            _thread = new Thread(UploadThread);
            _thread.Start();
        }

        private void CancelUpload()
        {
            _cancel.Set();
        }

        private void OnUploadDone(Exception error)
        {
            if (error != null)
            {
                _error = error;
                // Setting DialogResult on the modal form closes it; the caller reads Error after
                // ShowDialog returns Cancel.
                DialogResult = DialogResult.Cancel;
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        private void UploadThread()
        {
            try
            {
                var total = _values.Count;
                var written = 0;
                
                // Holds the ModBusPlus instance for the whole pass, so other code that locks on
                // the same object waits until the upload ends or is cancelled.
                lock (_mb)
                {
                    foreach (var (address, value) in _values)
                    {
                        _mb.Write(_slaveId, address, ModBusPlus.WriteMode.Auto, value);
                        written++;
                        
                        // Percent done, in whole numbers: with 3 values, the bar moves to 33, 66,
                        // then 100. An empty set never enters the loop, so total is never used as
                        // a divisor at zero.
                        UpdateProgressBar(written * 100 / total);
                        // The pause comes before the cancel check, so a cancel takes effect only
                        // after the current write and its delay.
                        Thread.Sleep(_delay);

                        if(_cancel.WaitOne(0))
                        {
                            // canceled; the dialog is closed on its own thread
                            this.Invoke(new Action(() => DialogResult = DialogResult.Cancel));
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.Invoke(new Action<Exception>(OnUploadDone), e);
                return;
            }

            // The collection expression builds a one-element argument array holding null, so
            // OnUploadDone sees no error and returns OK.
            this.Invoke(new Action<Exception>(OnUploadDone), [null!]);
        }

        private void UploadForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the window, including the close caused by setting DialogResult, signals the
            // worker to stop.
            CancelUpload();
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            CancelUpload();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            progressBar = new ProgressBar();
            cancelBtn = new Button();
            countLabel = new Label();
            SuspendLayout();
            // 
            // progressBar
            // 
            progressBar.Location = new Point(56, 58);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(308, 23);
            progressBar.TabIndex = 0;
            // 
            // cancelBtn
            // 
            cancelBtn.Location = new Point(173, 87);
            cancelBtn.Name = "cancelBtn";
            cancelBtn.Size = new Size(75, 23);
            cancelBtn.TabIndex = 1;
            cancelBtn.Text = "Отмена";
            cancelBtn.UseVisualStyleBackColor = true;
            cancelBtn.Click += cancelBtn_Click;
            // 
            // countLabel
            // 
            countLabel.AutoSize = true;
            countLabel.Location = new Point(53, 31);
            countLabel.Name = "countLabel";
            countLabel.Size = new Size(35, 13);
            countLabel.TabIndex = 2;
            countLabel.Text = "countLabel";
            // 
            // UploadForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(423, 142);
            Controls.Add(countLabel);
            Controls.Add(cancelBtn);
            Controls.Add(progressBar);
            Name = "UploadForm";
            Text = "Загрузка регистров";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
