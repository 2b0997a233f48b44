/*
 * Drives MBScanForm end to end through its own controls, against an in-process TestDevice, a
 * PtyBridge for the serial path and temporary copies of the DeviceFile text. Each test builds its
 * own form and device in using blocks, so no state carries from one test to the next. Most tests
 * stop pollTimer or call Poll directly, so register reads happen at known points. The checks then
 * compare row texts, status text, device registers and the FileConfig read back after SaveValues
 * against values worked out from DeviceFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MBView;
using MBView.Controls;
using ModBusPlusComponent;
using Modbus_Poll_CS;
using Xunit;

namespace ModbusPoll.Tests
{
    public class MBScanFormTests
    {
        /// <summary>
        /// Semicolon-separated device description shared by the file tests: header fields,
        /// registers 0 to 8 and 1960, a bit row at 3.2, two messages for register 7, and two
        /// graphics pages whose S entries link to each other. The tests rely on these values:
        /// register 0 holds 10, register 2 holds binary 0101 (5), bit 3.2 holds 1 and register 1960
        /// holds 777.
        /// </summary>
        public const string DeviceFile = @"name;Dev
model;M1
sw;1.0
txt1;T1
regs;30
reg;0;;op;T;;;10;Number;V;;HW0
reg;1;;rw;;;;;<op> Mode;;0:Stop,1:Run;
reg;2;b;en;T;;;0000 0000 0000 0101;Flags;;;
reg;3.2;;op;T;;;1;Bit;;;
reg;4;;op;;;;;Уровень доступа;;0:None,1:Op;
reg;5;;;;hdn;;;Hidden;;;
reg;6;;op;;3.0;;;Shown by bit;;;
reg;7;;op;;;;;Pump;;;
reg;8;;;T;;;1;State;;0:Idle,1:Busy;
reg;1960;;fa;T;;;777;Serial;;;
msg;7;0;;Off;;
msg;7;1;;On;;
pag;0;Main
grf;10;10;80;20;V;U0;0;0;val;;Arial;10;000000
grf;10;40;80;20;B;;;1;val;;Arial;10;000000;1;;
grf;10;70;40;20;S;SN;;;;;Arial;10;000000;0;next;
pag;1;Two
grf;10;70;40;20;S;SP;;;;;Arial;10;000000;0;prev;
";

        /// <summary>
        /// Joins the displayed value of every row with commas, so twenty empty rows compare equal
        /// to nineteen commas.
        /// </summary>
        private static string Values(MBScanForm form) =>
            string.Join(",", form.RegisterControls.Select(c => c.Value.Text));

        [Fact]
        public void The_window_opens_with_20_default_rows_and_the_page_list()
        {
            using var form = Ui.NewForm();
            Assert.Equal(20, form.RegisterControls.Length);
            // The page list starts with 500 entries, and the first one names the block of
            // registers 0 to 19.
            Assert.Equal(500, form.PageTitlesCombo.Items.Count);
            Assert.Equal("Рег.0-19", form.PageTitlesCombo.Text);
            Assert.Equal(Enumerable.Range(0, 20).Select(i => i.ToString()), form.RegisterControls.Select(c => c.Index.Text));
            Assert.All(form.RegisterControls, c =>
            {
                Assert.Equal("DefaultDisplay", c.Display.GetType().Name);
                Assert.Same(form, c.Combo.Parent);
                Assert.Same(form, c.Input.Parent);
                Assert.NotNull(c.OnWriteValue);
            });
        }

        [Fact]
        public void Connects_over_a_serial_port_polls_and_disconnects()
        {
            using var device = new TestDevice((2, 22));
            // A nonexistent path is opened first, so the status must show the opening error before
            // the bridge's path is used.
            using var pty = new PtyBridge(device.Port);
            using var form = Ui.NewForm();
            form.portCombo.Text = "/nonexistent/tty";
            form.openPortBtn.PerformClick();
            Assert.StartsWith("Ошибка открытия /nonexistent/tty", form.statusLabel.Text);

            form.portCombo.Text = pty.Path;
            form.baudCombo.Text = "19200";
            form.openPortBtn.PerformClick();
            Assert.Equal(pty.Path + " opened successfully", form.statusLabel.Text);
            // With the timer stopped, the value checked below comes from the explicit Poll and not
            // from a timer tick.
            form.pollTimer.Stop();
            Ui.Run(form.Poll);
            Assert.Equal("22", form.RegisterControls[2].Value.Text);
            form.closeBtn.PerformClick();
            Assert.Equal(pty.Path + " closed successfully", form.statusLabel.Text);
        }

        [Fact]
        public void Connects_over_TCP_and_a_bad_address_shows_an_error()
        {
            using var device = new TestDevice((1, 11));
            using var form = Ui.Connected(device);
            Assert.Equal("11", form.RegisterControls[1].Value.Text);
            form.closeBtn.PerformClick();

            form.tcpBox.Text = "device:502";
            // The bad address yields one Error, and the read count of 1 shows that no read reached
            // the device after it.
            Assert.Equal(new[] { "Error" }, Ui.Dialogs(() => form.tcpBtn.PerformClick()));
            Assert.Equal(1, device.ReadStarts().Count);
        }

        [Fact]
        public void The_timer_polls_the_page_and_a_failed_read_blanks_the_rows()
        {
            using var device = new TestDevice((0, 5), (19, -3));
            using var form = Ui.NewForm();
            form.tcpBox.Text = device.Address;
            form.tcpBtn.PerformClick();
            // Pumps the message loop for up to 400 rounds of 10 ms, about four seconds, until the
            // timer has issued two reads.
            for (int i = 0; i < 400 && device.ReadStarts().Count < 2; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            form.pollTimer.Stop();
            Application.DoEvents();
            // Both timer reads start at register 0, the first page, and fill rows 0 and 19 with 5
            // and -3.
            Assert.Equal(new[] { 0, 0 }, device.ReadStarts().Take(2));
            Assert.Equal("5", form.RegisterControls[0].Value.Text);
            Assert.Equal("-3", form.RegisterControls[19].Value.Text);
            Assert.Equal("Read successful", form.statusLabel.Text);
            Assert.Contains("Нет ответа: 0", form.countersLabel.Text);

            // A 45-byte all-zero reply is expected to fail the checksum; the no-response counter
            // then reaches 1 and all twenty rows are blanked.
            device.Raw = new byte[45];
            Ui.Run(form.Poll);
            Assert.Equal("CRC error", form.statusLabel.Text);
            Assert.Contains("Нет ответа: 1", form.countersLabel.Text);
            Assert.Equal(string.Join(",", new string[20]), Values(form));
        }

        [Fact]
        public void Pages_through_registers_and_switches_to_the_registration_page_set()
        {
            using var device = new TestDevice();
            using var form = Ui.Connected(device);
            // Polls once, then checks that the device read started at start and that the first row
            // shows that index.
            void Poll(int start)
            {
                Ui.Run(form.Poll);
                Assert.Equal(start, device.ReadStarts().Last());
                Assert.Equal(start.ToString(), form.RegisterControls[0].Index.Text);
            }

            form.nextBtn.PerformClick();
            Poll(20);
            form.prevBtn.PerformClick();
            Poll(0);
            // Goto 45 lands on the page starting at 40, because pages are blocks of twenty
            // registers; row 0 shows 40 and the title reads 40-59.
            form.gotoBox.Text = "45";
            form.gotoBtn.PerformClick();
            Poll(40);
            Assert.Equal("Рег.40-59", form.PageTitlesCombo.Text);
            // Choosing entry 3 and raising the commit event reads from 60, three blocks of twenty.
            form.PageTitlesCombo.SelectedIndex = 3;
            Ui.Raise(form.PageTitlesCombo, "OnSelectionChangeCommitted");
            Poll(60);

            form.OpenFile(Ui.TempFile(DeviceFile));
            // With the file loaded, checking registrationCheck appends the registration page as
            // the last list entry; selecting it reads from 1960, where the file's Serial register
            // sits.
            form.registrationCheck.Checked = true;
            Assert.Equal("Регистрация устройства", form.PageTitlesCombo.Items.Cast<string>().Last());
            form.PageTitlesCombo.SelectedIndex = form.PageTitlesCombo.Items.Count - 1;
            Ui.Raise(form.PageTitlesCombo, "OnSelectionChangeCommitted");
            Poll(1960);
            Assert.Equal("Serial", form.RegisterControls[0].Description.Text);
            // Registers past the registration page's place in the list keep their block.
            form.gotoBox.Text = "1985";
            form.gotoBtn.PerformClick();
            Poll(1980);
        }

        [Fact]
        public void A_row_writes_its_register_and_a_bad_entry_writes_nothing()
        {
            using var device = new TestDevice();
            using var form = Ui.Connected(device);
            // The write goes straight to device register 3, and the next poll shows it in the row.
            form.RegisterControls[3].ValueWrite("42");
            Assert.Equal(42, device[3]);
            Ui.Run(form.Poll);
            Assert.Equal("42", form.RegisterControls[3].Value.Text);

            var frames = device.Frames.Count;
            // An empty entry and "4x" each give one Error and, as the frame count check below
            // shows, send nothing to the device.
            Assert.Equal(new[] { "Error" }, Ui.Dialogs(() => form.RegisterControls[3].ValueWrite("")));
            Assert.Equal(new[] { "Error" }, Ui.Dialogs(() => form.RegisterControls[3].ValueWrite("4x")));
            // Escape discards an edit, also when hiding the box takes the focus away.
            var row = form.RegisterControls[4];
            // Opening the editor, typing 77, then Escape followed by the focus loss must leave the
            // frame count unchanged.
            row.ActivateInput(null, EventArgs.Empty);
            row.Input.Text = "77";
            Ui.Raise(row.Input, "OnKeyDown", new KeyEventArgs(Keys.Escape));
            Ui.Raise(row.Input, "OnLostFocus");
            Assert.Equal(frames, device.Frames.Count);

            // An 8-byte all-zero reply makes the write of 5 fail with an Error, and register 3
            // keeps 42.
            device.Raw = new byte[8];
            Assert.Equal(new[] { "Error" }, Ui.Dialogs(() => form.RegisterControls[3].ValueWrite("5")));
            Assert.Equal(42, device[3]);
        }

        [Fact]
        public void An_opened_file_shows_its_rows_and_model_info()
        {
            // Device values are chosen against DeviceFile: 6 in register 2 shows as binary 0110,
            // 0b0100 in register 3 sets bit 2 for the 3.2 row and leaves bit 0 clear, and 1 in
            // registers 4 and 7 selects their second choice.
            using var device = new TestDevice((0, 12), (2, 6), (3, 0b0100), (4, 1), (6, 66), (7, 1));
            using var form = Ui.Connected(device);
            // A missing file gives an Error and leaves the default rows in place.
            Assert.Equal(new[] { "Error" }, Ui.Dialogs(() => form.OpenFile("/nonexistent.csv")));
            Assert.Equal("DefaultDisplay", form.RegisterControls[0].Display.GetType().Name);

            form.OpenFile(Ui.TempFile(DeviceFile));
            Ui.Run(form.Poll);
            var rows = form.RegisterControls;
            Assert.Equal("(V) Number", rows[0].Description.Text);
            Assert.Equal("12", rows[0].Value.Text);
            Assert.Equal(new[] { "0:Stop", "1:Run" }, rows[1].Combo.Items.Cast<string>());
            Assert.True(rows[1].Combo.Visible);
            Assert.Equal("0000 0000 0000 0110", rows[2].Value.Text);
            Assert.Equal(1, rows[3].Combo.SelectedIndex);
            Assert.Equal("1:Op", rows[4].Value.Text);
            // Row 5 is hidden by its hdn field. Row 6 follows bit 0 of register 3 (its 3.0 field):
            // 0b0100 leaves that bit clear and hides the row, and 0b0101 before the next poll
            // shows it with 66.
            Assert.False(rows[5].Description.Visible);
            Assert.False(rows[6].Description.Visible);
            Assert.Equal("1:On", rows[7].Combo.SelectedItem);
            Assert.Contains(form.Controls.OfType<Label>(), l => l.Text == "Dev");
            Assert.Contains(form.Controls.OfType<Label>(), l => l.Text == "M1");

            device.Device.Registers[3] = 0b0101;
            Ui.Run(form.Poll);
            Assert.True(rows[6].Description.Visible);
            Assert.Equal("66", rows[6].Value.Text);
        }

        [Fact]
        public void A_compare_file_marks_file_values_and_descriptions_until_cleared()
        {
            using var form = Ui.NewForm();
            form.OpenFile(Ui.TempFile(DeviceFile));
            // The compare copy differs only in the name and in register 0's value and description,
            // so row 0 shows 11 as its file value, and both the description and the Dev2 label
            // turn red.
            form.OpenCompare(Ui.TempFile(DeviceFile.Replace("name;Dev", "name;Dev2").Replace(";10;Number;", ";11;Number 2;")));
            var row = form.RegisterControls[0];
            Assert.True(row.FileValue.Visible);
            Assert.Equal("11", row.FileValue.Text);
            Assert.Equal(System.Drawing.Color.Red, row.Description.ForeColor);
            Assert.Equal(System.Drawing.Color.Red, form.Controls.OfType<Label>().Single(l => l.Text == "Dev2").ForeColor);
            // A read-only choice that equals the file's value is not marked.
            form.RegisterControls[8].ValueRead(1);
            Assert.Equal("1:Busy", form.RegisterControls[8].FileValue.Text);
            Assert.Equal(System.Drawing.SystemColors.ControlText, form.RegisterControls[8].FileValue.ForeColor);

            // Paging away and back keeps the compare marks.
            form.nextBtn.PerformClick();
            form.prevBtn.PerformClick();
            Assert.True(row.FileValue.Visible);

            form.nextBtn.PerformClick();
            // Clearing while on the page from 20 still removes the marks from page 0 once that
            // page is shown again.
            form.clearCompareBtn.PerformClick();
            Assert.Equal("20", row.Index.Text);
            form.prevBtn.PerformClick();
            Assert.False(row.FileValue.Visible);
            Assert.Equal(System.Drawing.SystemColors.ControlText, row.Description.ForeColor);
            Assert.DoesNotContain(form.Controls.OfType<Label>(), l => l.Text == "Dev2");
        }

        [Fact]
        public void Without_a_connection_save_writes_the_file_values()
        {
            using var form = Ui.NewForm();
            form.OpenFile(Ui.TempFile(DeviceFile));
            var path = Path.GetTempFileName();
            // With no connection, SaveValues writes the opened file's own values, including text
            // T1 and register 1960's 777.
            form.SaveValues(path);
            var saved = FileConfig.FromFile<FileConfig>(path);
            Assert.Equal("10", saved.Registers[0].Value);
            Assert.Equal("777", saved.Registers[1960].Value);
            Assert.Equal("T1", saved.Texts[0]);
        }

        [Fact]
        public void Save_then_FromFile_keeps_the_device_values_bits_and_messages()
        {
            using var device = new TestDevice((0, 123), (2, 9), (3, 0b0100), (1960, 4321));
            using var form = Ui.Connected(device);
            form.OpenFile(Ui.TempFile(DeviceFile));
            var path = Path.GetTempFileName();
            form.SaveValues(path);
            var saved = FileConfig.FromFile<FileConfig>(path);
            // The expected RegCount of 1961 is one more than the highest address, 1960.
            Assert.Equal(("Dev", "M1", "1.0", 1961), (saved.Name, saved.Model, saved.SW, saved.RegCount));
            Assert.Equal("123", saved.Registers[0].Value);
            // Register 2, a b row, is saved as 16 binary digits in four groups, so 9 becomes 0000
            // 0000 0000 1001.
            Assert.Equal("0000 0000 0000 1001", saved.Registers[2].Value);
            // The bit row 3.2 keeps its BitAddress and saves 1, since 0b0100 has bit 2 set.
            Assert.Equal(new BitAddress(3, 2), saved.Registers[3].Address);
            Assert.Equal("1", saved.Registers[3].Value);
            Assert.Equal("4321", saved.Registers[1960].Value);
            Assert.Equal(new[] { "Off", "On" }, saved.Registers[7].Messages.Values.Select(m => m.Description));
        }

        [Fact]
        public void Upload_writes_the_file_values_and_keeps_the_other_bits()
        {
            using var device = new TestDevice((2, 0), (3, 0b1001));
            using var form = Ui.Connected(device);
            form.UploadFile(Ui.TempFile(DeviceFile));
            Assert.Equal(10, device[0]);
            Assert.Equal(5, device[2]);
            // Only bit 2 of register 3 is written, so 0b1001 becomes 0b1101 with bits 0 and 3
            // kept; register 2 takes 5 from its binary 0101.
            Assert.Equal(0b1101, device[3]);
            Assert.Equal(777, device[1960]);

            // A non-numeric value, ten in place of 10, makes the upload give an Error.
            Assert.Equal(new[] { "Error" }, Ui.Dialogs(() => form.UploadFile(Ui.TempFile(DeviceFile.Replace(";10;Number;", ";ten;Number;")))));
        }

        [Fact]
        public void The_graphics_window_shows_live_values_and_writes_to_the_device()
        {
            using var device = new TestDevice((0, 321));
            using var form = Ui.Connected(device);
            form.OpenFile(Ui.TempFile(DeviceFile));
            // graphicsBtn is enabled after the file is opened; after a poll, the view's single
            // ValueText shows register 0.
            Assert.True(form.graphicsBtn.Enabled);
            form.graphicsBtn.PerformClick();
            var view = form.View;
            Ui.Run(form.Poll);
            Assert.Equal("321", view.Controls.OfType<ValueText>().Single().Text);

            // Clicking the B picture writes 1 to register 1, the register and value given in its
            // grf line.
            Ui.Raise(view.Controls.OfType<StaticPicture>().Single(), "OnClick");
            Assert.Equal(1, device[1]);

            // The in-place editor writes on Enter; switching the page and then moving the focus
            // away from the detached editor must not reach its disposed updater.
            Ui.Raise(view.Controls.OfType<ValueText>().Single(), "OnClick");
            var editor = view.Controls.OfType<TextBox>().Single();
            editor.Text = "84";
            Ui.Raise(editor, "OnKeyDown", new KeyEventArgs(Keys.Return));
            Assert.Equal(84, device[0]);
            // Each page has one S action, next on page 0 and prev on page 1, so two clicks go to
            // page Two and back.
            Ui.Raise(view.Controls.OfType<ActionButton>().Single(), "OnClick");
            Ui.Raise(view.Controls.OfType<ActionButton>().Single(), "OnClick");
            var errors = new List<Exception>();
            // Handler errors raised during the focus change surface through
            // Application.ThreadException, so the test collects them there and expects none.
            ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
            Application.ThreadException += onError;
            form.tcpBox.Focus();
            Application.ThreadException -= onError;
            Assert.Empty(errors);

            // Closing the view clears form.View.
            view.Close();
            Assert.Null(form.View);
        }
    }
}
