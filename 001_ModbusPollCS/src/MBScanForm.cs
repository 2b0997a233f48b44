/*
 * Connects to a Modbus device through one ModBusPlus object, using either the form's ModBusSerial
 * or a new ModBusSocket, then polls on a 500 ms timer once a connection opens. Each poll reads on
 * a worker thread under a lock on _modBusPlus. The answer goes to the pages display and the
 * graphics view, unless the address list was rebuilt while the read ran. Page changes, the
 * graphics view and opened files all rebuild the polled address list through UpdateAddresses.
 * Writes from rows and the view meet in OnWriteValue and use the same lock. Description files are
 * opened, compared, saved with read values, or uploaded through UploadForm.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LinqExtensions;
using MBView;
using MBView.Controls;
using ModBusPlusComponent;
using ModBusPlusComponent.Exceptions;
using ModBusPlusComponent.RangeReceivers;
using Modbus_Poll_CS.Logger;
using Modbus_Poll_CS.PagesDisplays;
using ComboBox = System.Windows.Forms.ComboBox;

namespace Modbus_Poll_CS
{
    /// <summary>
    /// Main window: connects to the device over a serial port or TCP, polls the registers of the
    /// page shown, writes what the rows and the graphics window ask for, and opens, compares,
    /// saves and uploads description files.
    /// </summary>
    public class MBScanForm : Form
    {
        private const int PollInterval = 500;
        /// <summary>
        /// Milliseconds, set on the serial port's read and write timeouts each time the port button
        /// is pressed.
        /// </summary>
        private const int SerialTimeout = 1000;
        private const int UploadDelay = 50;
        /// <summary>
        /// Row i is placed at RowTop + i * RowHeight, so row 2 sits at 168 + 48 = 216; the client
        /// height is derived from the same pair.
        /// </summary>
        private const int RowTop = 168;
        private const int RowHeight = 24;

        /// <summary>
        /// Kept for the life of the form and reused by each serial connect; ModBusPlus is built
        /// around it.
        /// </summary>
        private readonly ModBusSerial _serial = new ModBusSerial();
        private readonly ModBusPlus _modBusPlus;
        /// <summary>
        /// One slot; Poll checks CurrentCount before waiting, so a busy semaphore skips the tick.
        /// </summary>
        private readonly SemaphoreSlim _pollSemaphore = new SemaphoreSlim(1, 1);
        private IPagesDisplay _pagesDisplay;
        private MBScanFileInfo _fileInfo;
        /// <summary>
        /// Null while no compare file is loaded; ShowPage marks rows only when it is set.
        /// </summary>
        private MBScanFileInfo _compareInfo;
        private ModelInfoTexts _fileTexts;
        private ModelInfoTexts _compareTexts;
        private MultiPageView _view;
        /// <summary>
        /// The last answer that Poll accepted; DoUpdate hands it to rows of the opened file.
        /// </summary>
        private Dictionary<int, int> _data;
        // Counts address changes, so a poll answer for addresses no longer shown is dropped.
        private int _addressesVersion;

        private System.ComponentModel.IContainer components = null;
        internal System.Windows.Forms.Timer pollTimer;
        internal ComboBox portCombo;
        internal ComboBox baudCombo;
        internal NumericUpDown slaveIdBox;
        internal Button openPortBtn;
        internal TextBox tcpBox;
        internal Button tcpBtn;
        internal Button closeBtn;
        internal Label statusLabel;
        internal Label countersLabel;
        internal Button openFileBtn;
        internal Button compareBtn;
        internal Button clearCompareBtn;
        internal Button saveBtn;
        internal Button uploadBtn;
        internal Button graphicsBtn;
        internal Button prevBtn;
        internal Button nextBtn;
        internal TextBox gotoBox;
        internal Button gotoBtn;
        internal CheckBox registrationCheck;

        public ComboBox PageTitlesCombo { get; private set; }

        /// <summary>
        /// One set of controls per page row, PageStep of them, filled by InitializeComponent.
        /// </summary>
        public RegisterControls[] RegisterControls { get; } = new RegisterControls[IndexRangePagesDisplay.PageStep];

        public MBScanForm()
        {
            _modBusPlus = new ModBusPlus(_serial);
            InitializeComponent();
            // Before any file is opened the display gets no file info; Switch, then ShowPage,
            // draws the first page and loads its addresses, though polling starts only after
            // Connect.
            _pagesDisplay = new IndexRangePagesDisplay(this, null);
            _pagesDisplay.Switch();
            ShowPage();
            ShowStatus();
            FormClosed += MBScanForm_FormClosed;
        }

        internal MultiPageView View => _view;

        /// <summary>
        /// slaveIdBox is limited to 1..247, so the cast to byte keeps the value.
        /// </summary>
        private byte SlaveId => (byte)slaveIdBox.Value;

        private void ShowError(Exception e)
        {
            Log.Logger.LogError(e.Message, e);
            new ErrorMessageBox(e).Show();
        }

        private void ShowStatus()
        {
            statusLabel.Text = _modBusPlus.Status;
            countersLabel.Text = $"Запросов: {_modBusPlus.RequestCount}   Ответов: {_modBusPlus.ResponseCount}   Нет ответа: {_modBusPlus.NoAnswerCount}";
        }

        #region Connection

        private void Connect(IModBus modBus, string port, int rate)
        {
            // Stops the timer and closes the old connection before the ModBus object is swapped.
            Disconnect();
            _modBusPlus.ModBus = modBus;
            var opened = _modBusPlus.Open(port, rate);
            Log.Logger.LogInfo(_modBusPlus.Status);
            ShowStatus();
            // The timer starts only when Open succeeded; the address list is reloaded first so the
            // new connection reads the current page.
            if (opened)
            {
                UpdateAddresses();
                pollTimer.Start();
            }
        }

        private void Disconnect()
        {
            // The timer is stopped even when nothing is open, so no tick starts a read during or
            // after the close.
            pollTimer.Stop();
            if (!_modBusPlus.IsOpen) return;
            // Close waits for a worker read in Poll, which holds the same lock.
            lock (_modBusPlus)
            {
                _modBusPlus.Close();
            }
            ShowStatus();
        }

        private void openPortBtn_Click(object sender, EventArgs e)
        {
            _serial.Serial.ReadTimeout = SerialTimeout;
            _serial.Serial.WriteTimeout = SerialTimeout;
            // baudCombo is a drop-down list of numeric items, so the parse gets one of them.
            Connect(_serial, portCombo.Text, int.Parse(baudCombo.Text));
        }

        private void tcpBtn_Click(object sender, EventArgs e)
        {
            IPEndPoint endPoint;
            try
            {
                var parts = tcpBox.Text.Split(':');
                endPoint = new IPEndPoint(IPAddress.Parse(parts[0]), int.Parse(parts[1]));
            }
            catch (Exception ex)
            {
                ShowError(new Exception($"Неверный адрес \"{tcpBox.Text}\", ожидается адрес:порт", ex));
                return;
            }
            // A socket has no baud rate, so 0 is passed and the typed text serves as the port
            // name.
            Connect(new ModBusSocket(endPoint), tcpBox.Text, 0);
        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            Disconnect();
        }

        private void MBScanForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Disconnect();
        }

        #endregion

        #region Poll

        /// <summary>
        /// The addresses of the page shown, the visibility registers of its rows and, while the
        /// graphics window is open, the addresses of its page.
        /// </summary>
        private void UpdateAddresses()
        {
            // Page addresses come first, in page order; extra addresses are appended after them.
            var addresses = _pagesDisplay.Addresses.ToList();
            if (_fileInfo != null)
            {
                // For each page register in the file whose visibility depends on another register,
                // that register is also polled so rows can be hidden from the same answer.
                addresses.AddRange(_pagesDisplay.Addresses
                    .Where(_fileInfo.RegisterRows.ContainsKey)
                    .Select(a => _fileInfo.RegisterRows[a].GetInfo())
                    .Where(info => info != null && info.IsVisibilityControlledByAddress)
                    .Select(info => info.VisibilityAddress.address));
            }
            if (_view != null)
            {
                addresses.AddRange(_view.Addresses);
            }
            // Clearing, adding and bumping the version under the poll lock means a read sees
            // either the old list or the new one, never half of each.
            lock (_modBusPlus)
            {
                _modBusPlus.ClearAddresses();
                _modBusPlus.AddAddresses(addresses);
                _addressesVersion++;
            }
        }

        /// <summary>
        /// Reads once off the UI thread; a tick that comes while a read is still running is
        /// skipped.
        /// </summary>
        internal async Task Poll()
        {
            // Returns at once instead of queueing behind a running read.
            if (_pollSemaphore.CurrentCount == 0 || !_modBusPlus.IsOpen) return;
            using (await SemaphoreLocker.Lock(_pollSemaphore))
            {
                // Taken on the UI thread, since slaveIdBox belongs to it, before the work moves to
                // Task.Run.
                var slaveId = SlaveId;
                var version = 0;
                Dictionary<int, int> data = null;
                ModBusReadError error = null;
                await Task.Run(() =>
                {
                    lock (_modBusPlus)
                    {
                        try
                        {
                            // Captured inside the same lock as the read, so it names the list that
                            // was actually read.
                            version = _addressesVersion;
                            // The receiver may hand back its own table, so a copy is kept.
                            data = new Dictionary<int, int>(_modBusPlus.Read(slaveId));
                        }
                        catch (ModBusReadError e)
                        {
                            error = e;
                        }
                    }
                });
                ShowStatus();
                if (error != null)
                {
                    Log.Logger.LogWarning(error.Message);
                    // A failed read blanks every row; _data keeps the last accepted answer.
                    foreach (var controls in RegisterControls)
                    {
                        controls.Blank();
                    }
                    return;
                }
                // Example: a read starts at version 3, the user changes page (version 4), and the
                // answer is dropped; the next tick reads the new list.
                if (version != _addressesVersion) return;
                // Assigned before the pages display is updated, so DoUpdate sees this answer.
                _data = data;
                _pagesDisplay.Update(data);
                _view?.DoUpdate(data);
            }
        }

        private async void pollTimer_Tick(object sender, EventArgs e)
        {
            await Poll();
        }

        /// <summary>
        /// Shows the values of the page, in page order; rows of the opened file get the whole
        /// answer, so that their visibility register can hide them.
        /// </summary>
        public void DoUpdate(short[] values)
        {
            // values[i] must match the i-th page address, so the values have to arrive in page
            // order.
            foreach (var (i, address) in _pagesDisplay.Addresses.Indexed())
            {
                if (_fileInfo != null && _fileInfo.RegisterRows.TryGetValue(address, out var row))
                {
                    // File rows get the whole answer dictionary, which also holds their visibility
                    // registers.
                    row.ValueChanged(RegisterControls[i], _data);
                }
                else
                {
                    RegisterControls[i].ValueRead(values[i]);
                }
            }
        }

        #endregion

        #region Pages

        /// <summary>
        /// Draws the selected page, marks it against the compare file and polls its addresses.
        /// </summary>
        private void ShowPage()
        {
            // Compare runs after Display because Apply resets the compare tooltip; drawing before
            // it would erase the marks.
            using (new LayoutSuspender(this))
            {
                _pagesDisplay.Display();
                if (_compareInfo != null)
                {
                    _pagesDisplay.Compare(_compareInfo);
                }
            }
            // The page shown decides what is polled, so the list is rebuilt after each redraw.
            UpdateAddresses();
        }

        private void CreatePagesDisplay()
        {
            // Both display kinds get the current file; the checkbox picks which one.
            _pagesDisplay = registrationCheck.Checked
                ? new IndexRangeWithRegPagesDisplay(this, _fileInfo)
                : new IndexRangePagesDisplay(this, _fileInfo);
            _pagesDisplay.Switch();
            ShowPage();
        }

        private void PageTitlesCombo_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Each page change is followed by ShowPage, so drawing and the polled addresses follow
            // the new page.
            _pagesDisplay.SelectPage(PageTitlesCombo.SelectedIndex);
            ShowPage();
        }

        private void prevBtn_Click(object sender, EventArgs e)
        {
            _pagesDisplay.PrevPage();
            ShowPage();
        }

        private void nextBtn_Click(object sender, EventArgs e)
        {
            _pagesDisplay.NextPage();
            ShowPage();
        }

        private void gotoBtn_Click(object sender, EventArgs e)
        {
            // A non-number leaves the page as it was and only shows the error.
            if (!int.TryParse(gotoBox.Text, out var register))
            {
                ShowError(new Exception($"\"{gotoBox.Text}\" не номер регистра"));
                return;
            }
            _pagesDisplay.SelectPageByRegister(register);
            ShowPage();
        }

        private void registrationCheck_CheckedChanged(object sender, EventArgs e)
        {
            CreatePagesDisplay();
        }

        #endregion

        #region Writes

        private void OnWriteValue(object sender, ModBusPlus.WriteSingleEventArgs args)
        {
            // The sender could not build a value, so nothing is written.
            if (args.Error != null)
            {
                ShowError(new Exception(args.Error));
                return;
            }
            try
            {
                lock (_modBusPlus)
                {
                    // Holds the poll lock so a write frame does not interleave with a read on the
                    // same connection.
                    _modBusPlus.Write(SlaveId, args);
                }
            }
            catch (ModBusWriteError e)
            {
                ShowError(e);
            }
            ShowStatus();
        }

        #endregion

        #region Files

        /// <summary>
        /// Asks for a file with the dialog and, unless cancelled, runs the job on its path.
        /// </summary>
        private static void WithPath(FileDialog dialog, Action<string> job)
        {
            // The filter is set before the dialog is disposed by the using block below.
            dialog.Filter = "Описание устройства (*.csv)|*.csv|Все файлы|*.*";
            using (dialog)
            {
                if (dialog.ShowDialog() == DialogResult.OK) job(dialog.FileName);
            }
        }

        private MBScanFileInfo LoadFile(string path)
        {
            try
            {
                return MBScanFileInfo.FromFile(path);
            }
            catch (Exception e)
            {
                // The error carries the path; callers stop when null comes back.
                ShowError(new Exception($"Ошибка чтения файла {path}", e));
                return null;
            }
        }

        internal void OpenFile(string path)
        {
            var info = LoadFile(path);
            if (info == null) return;
            // The graphics window shows pages of the previous file; its close handler clears _view
            // and reloads the addresses.
            _view?.Close();
            _fileInfo = info;
            _fileTexts.SetInfo(info);
            compareBtn.Enabled = true;
            saveBtn.Enabled = true;
            // The graphics button works only when the file defines control pages.
            graphicsBtn.Enabled = info.ControlsPages.Count > 0;
            // Reset before the new display is built, so the new file is not marked against an
            // older compare file.
            ResetCompare();
            CreatePagesDisplay();
        }

        internal void OpenCompare(string path)
        {
            var info = LoadFile(path);
            if (info == null) return;
            _compareInfo = info;
            _compareTexts.SetInfo(info);
            // Each text set is compared with the other, so both rows show their differences.
            _fileTexts.CompareWith(_compareTexts);
            _compareTexts.CompareWith(_fileTexts);
            clearCompareBtn.Enabled = true;
            ShowPage();
        }

        private void ResetCompare()
        {
            _compareInfo = null;
            _compareTexts.Clear();
            _compareTexts.ResetColors();
            _fileTexts.ResetColors();
            clearCompareBtn.Enabled = false;
        }

        /// <summary>
        /// Switch makes the next Display draw the same page again, now without marks.
        /// </summary>
        private void clearCompareBtn_Click(object sender, EventArgs e)
        {
            ResetCompare();
            _pagesDisplay.Switch();
            ShowPage();
        }

        /// <summary>
        /// Reads all the addresses in one pass, under the poll lock; the reads also fill the
        /// values that ModBusPlus keeps for bit writes.
        /// </summary>
        private Dictionary<int, int> ReadAll(IEnumerable<int> addresses)
        {
            lock (_modBusPlus)
            {
                // Built with MaxPerRequest, so the read follows the connection's limit on
                // registers per request.
                return new ReceiverResolver(_modBusPlus.MaxPerRequest).Resolve(addresses).Receive(_modBusPlus, SlaveId);
            }
        }

        /// <summary>
        /// Reads every register of the opened file in one pass and writes a description file with
        /// the values read; without a connection the file's own values are written.
        /// </summary>
        internal void SaveValues(string path)
        {
            try
            {
                // Without a connection values stays null and each row writes its own CSV.
                var values = _modBusPlus.IsOpen ? ReadAll(_fileInfo.RegisterRows.Keys) : null;
                var lines = new List<string>
                {
                    "name;" + _fileInfo.Name,
                    "model;" + _fileInfo.Model,
                    "sw;" + _fileInfo.SW
                };
                // Texts are numbered from one: the first is written as txt1.
                lines.AddRange(_fileInfo.Texts.Select((text, i) => $"txt{i + 1};{text}"));
                lines.Add("regs;" + _fileInfo.RegCount);
                // Register rows are written in address order, then the messages of registers that
                // have them.
                foreach (var (_, row) in _fileInfo.RegisterRows.OrderBy(kv => kv.Key))
                {
                    lines.Add(values == null ? row.ToCSV() : row.ToCSV(values));
                }
                lines.AddRange(_fileInfo.Registers.OrderBy(kv => kv.Key)
                    .Where(kv => kv.Value.Messages != null)
                    .SelectMany(kv => kv.Value.Messages.Values)
                    .Select(message => message.ToCSV()));
                File.WriteAllLines(path, lines);
            }
            catch (Exception e)
            {
                ShowError(new Exception($"Ошибка сохранения файла {path}", e));
            }
            // Reading counts requests and answers, so the counters are refreshed afterwards.
            ShowStatus();
        }

        /// <summary>
        /// Writes the values of the file's T registers to the device; their registers are read
        /// first, so that bit writes keep the other bits.
        /// </summary>
        internal void UploadFile(string path)
        {
            var info = LoadFile(path);
            if (info == null) return;
            try
            {
                // Binary values go through BinaryDisplay.ParseBinary, so "0000 0101" gives 5;
                // other values are decimal. A bad value or a repeated address throws and is
                // reported below.
                var values = info.Registers.Values
                    .Where(r => r.T && r.Value != string.Empty)
                    .ToDictionary(r => r.Address, r => r.IsBinary ? BinaryDisplay.ParseBinary(r.Value) : int.Parse(r.Value));
                // The result is not kept; the read fills the values ModBusPlus keeps for bit
                // writes.
                ReadAll(values.Keys.Select(a => a.address));
                using (var form = new UploadForm(SlaveId, _modBusPlus, values, UploadDelay))
                {
                    // An error is shown only when the dialog was cancelled and recorded one.
                    if (form.ShowDialog(this) == DialogResult.Cancel && form.Error != null)
                    {
                        ShowError(form.Error);
                    }
                }
            }
            catch (Exception e)
            {
                ShowError(new Exception($"Ошибка загрузки файла {path}", e));
            }
            ShowStatus();
        }

        #endregion

        #region Graphics

        private void graphicsBtn_Click(object sender, EventArgs e)
        {
            // Only one view exists at a time; another click brings it forward.
            if (_view != null)
            {
                _view.Activate();
                return;
            }
            // The view writes through the same OnWriteValue as the rows, and its page changes call
            // ViewPageSet.
            _view = new MultiPageView(OnWriteValue, ViewPageSet);
            _view.FormClosed += View_FormClosed;
            _view.CreateControls(_fileInfo.ControlsPages);
            _view.Show();
        }

        private void ViewPageSet(int page)
        {
            // The page number is not needed; UpdateAddresses asks the view for its current
            // addresses.
            UpdateAddresses();
        }

        private void View_FormClosed(object sender, FormClosedEventArgs e)
        {
            // DoUpdate would show the view again, so it is no longer fed.
            _view = null;
            // Reloaded without the view's addresses, which would otherwise still be polled.
            UpdateAddresses();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private Label AddLabel(int left, int top, int width, string text = "")
        {
            // Text is placed 3 px below top; each label is added to the form's controls.
            var label = new Label { Location = new Point(left, top + 3), Size = new Size(width, 20), Text = text };
            Controls.Add(label);
            return label;
        }

        private Button AddButton(int left, int top, int width, string text, EventHandler click, bool enabled = true)
        {
            var button = new Button { Location = new Point(left, top), Size = new Size(width, 24), Text = text, Enabled = enabled, UseVisualStyleBackColor = true };
            button.Click += click;
            Controls.Add(button);
            return button;
        }

        private Label[] AddInfoLabels(int top)
        {
            // Nine labels 108 px apart; ModelInfoTexts receives the first three separately and the
            // other six as one array.
            return Enumerable.Range(0, 9)
                .Select(i => AddLabel(8 + i * 108, top, 104))
                .ToArray();
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();
            // 
            // connection
            // 
            AddLabel(8, 8, 40, "Порт:");
            portCombo = new ComboBox { Location = new Point(50, 8), Size = new Size(110, 21), Text = "COM1" };
            portCombo.Items.AddRange(SerialPort.GetPortNames());
            AddLabel(168, 8, 64, "Скорость:");
            baudCombo = new ComboBox { Location = new Point(234, 8), Size = new Size(80, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            baudCombo.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200" });
            baudCombo.SelectedIndex = 0;
            AddLabel(322, 8, 48, "Адрес:");
            slaveIdBox = new NumericUpDown { Location = new Point(372, 8), Size = new Size(56, 21), Minimum = 1, Maximum = 247, Value = 1 };
            Controls.AddRange(new Control[] { portCombo, baudCombo, slaveIdBox });
            openPortBtn = AddButton(436, 7, 100, "Открыть порт", openPortBtn_Click);
            AddLabel(548, 8, 32, "TCP:");
            tcpBox = new TextBox { Location = new Point(582, 8), Size = new Size(130, 21), Text = "127.0.0.1:502" };
            Controls.Add(tcpBox);
            tcpBtn = AddButton(720, 7, 100, "Подключить", tcpBtn_Click);
            closeBtn = AddButton(828, 7, 100, "Закрыть", closeBtn_Click);
            statusLabel = AddLabel(8, 36, 500);
            countersLabel = AddLabel(516, 36, 420);
            // 
            // files
            // 
            openFileBtn = AddButton(8, 62, 120, "Открыть файл", (s, e) => WithPath(new OpenFileDialog(), OpenFile));
            compareBtn = AddButton(136, 62, 120, "Сравнить", (s, e) => WithPath(new OpenFileDialog(), OpenCompare), false);
            clearCompareBtn = AddButton(264, 62, 150, "Сбросить сравнение", clearCompareBtn_Click, false);
            saveBtn = AddButton(422, 62, 140, "Сохранить значения", (s, e) => WithPath(new SaveFileDialog(), SaveValues), false);
            uploadBtn = AddButton(570, 62, 150, "Загрузить в прибор", (s, e) => WithPath(new OpenFileDialog(), UploadFile));
            graphicsBtn = AddButton(728, 62, 100, "Графика", graphicsBtn_Click, false);
            var fileLabels = AddInfoLabels(90);
            _fileTexts = new ModelInfoTexts(fileLabels[0], fileLabels[1], fileLabels[2], fileLabels.Skip(3).ToArray());
            var compareLabels = AddInfoLabels(112);
            _compareTexts = new ModelInfoTexts(compareLabels[0], compareLabels[1], compareLabels[2], compareLabels.Skip(3).ToArray());
            // 
            // pages
            // 
            PageTitlesCombo = new ComboBox { Location = new Point(8, 138), Size = new Size(180, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            PageTitlesCombo.SelectionChangeCommitted += PageTitlesCombo_SelectionChangeCommitted;
            Controls.Add(PageTitlesCombo);
            prevBtn = AddButton(196, 137, 32, "<", prevBtn_Click);
            nextBtn = AddButton(232, 137, 32, ">", nextBtn_Click);
            AddLabel(276, 138, 36, "Рег.:");
            gotoBox = new TextBox { Location = new Point(314, 138), Size = new Size(60, 21) };
            Controls.Add(gotoBox);
            gotoBtn = AddButton(380, 137, 80, "Перейти", gotoBtn_Click);
            registrationCheck = new CheckBox { Location = new Point(472, 138), Size = new Size(220, 24), Text = "Регистрация устройства" };
            registrationCheck.CheckedChanged += registrationCheck_CheckedChanged;
            Controls.Add(registrationCheck);
            // 
            // register rows
            // 
            for (int i = 0; i < RegisterControls.Length; i++)
            {
                var top = RowTop + i * RowHeight;
                var controls = new RegisterControls(AddLabel(112, top, 56), AddLabel(172, top, 56))
                {
                    RWLabel = AddLabel(8, top, 24, "RW"),
                    Index = AddLabel(32, top, 76),
                    Description = AddLabel(172, top, 600)
                };
                controls.Description.AutoSize = true;
                controls.Combo.Location = controls.Value.Location;
                controls.Input.Location = controls.Value.Location;
                Controls.Add(controls.Combo);
                Controls.Add(controls.Input);
                controls.Combo.BringToFront();
                controls.Input.BringToFront();
                controls.OnWriteValue += OnWriteValue;
                RegisterControls[i] = controls;
            }
            // 
            // pollTimer
            // 
            pollTimer = new System.Windows.Forms.Timer(components) { Interval = PollInterval };
            pollTimer.Tick += pollTimer_Tick;
            // 
            // MBScanForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(944, RowTop + RegisterControls.Length * RowHeight + 8);
            Name = "MBScanForm";
            Text = "MBScan";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
