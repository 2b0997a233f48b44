/*
 * Tests the MBView layer: parsing a configuration file into registers, messages and control pages;
 * writing one control line and reading it back; and how View, MultiPageView and RegisterInputForm
 * react to register values and to user actions. FileConfigTests load a semicolon-separated file
 * through a temp file. ViewTests build pages from control lines through Reader, feed dictionaries
 * of register values to the views, and catch writes through the callback given to the view. One
 * test passes a combo's write to a ModBusPlus over TableRegisters, showing where the two-bit write
 * lands on the cached register value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using View = MBView.Controls.View;
using MBView;
using MBView.Controls;
using MBView.FileInfo;
using ModBusPlusComponent;
using Xunit;
using static ModBusPlusComponent.ModBusPlus;

namespace ModbusPoll.Tests
{
    public class FileConfigTests
    {
        /// <summary>
        /// Each line is split on semicolons. reg;x adds no register, so only five registers result.
        /// MsgCount is 4: the first msg line covers registers 3, 4 and 7, and the second adds one
        /// more message to 3.
        /// </summary>
        private const string File = @"name;N
regs;3
reg;0;;rw;;;;;<en> Tagged;;;
reg;1;;op;T;hdn;;5;Hidden;;;
reg;2;b;;;1.3;;;Shown by bit;В;0:Off,1:On;HW2
reg;3;;fa;;;;;With messages;;;
reg;4;;rw;;;;;Any level;;0..100;
reg;x
msg;3-4,7;1;;One;Two;X
msg;3;2;;!Alarm;;
pag;0;P
grf;1;2;3;4;T;T1;3;;;;Arial;10;0000FF
grf;1;2;3;4;C;;2;2;;;Arial;10;
";

        [Fact]
        public void Parses_access_tags_messages_hidden_and_visibility_fields_and_fills_states()
        {
            var config = FileConfig.FromFile<FileConfig>(Ui.TempFile(File));
            var r = config.Registers;
            // A <en> prefix raises a register's access to Engineer and is removed from its
            // description. rw alone gives Any, op gives Operator and fa gives Factory, and a
            // register with no code gets None.
            Assert.Equal((AccessLevel.Engineer, "Tagged"), (r[0].Access, r[0].Description));
            Assert.Equal((AccessLevel.Any, AccessLevel.Operator, AccessLevel.Factory, AccessLevel.None), (r[4].Access, r[1].Access, r[3].Access, r[2].Access));
            Assert.True(r[1].Hidden && r[1].T);
            // In r[1], hdn fills the visibility field and marks the register hidden instead of
            // naming a bit, so IsVisibilityControlledByAddress is false.
            Assert.Equal("5", r[1].Value);
            Assert.False(r[1].IsVisibilityControlledByAddress);
            Assert.Equal(new BitAddress(1, 3), r[2].VisibilityAddress);
            // b marks register 2 binary. Its 0:Off,1:On counts as a range, while 0..100 on
            // register 4 does not.
            Assert.True(r[2].IsBinary && r[2].HasRange);
            Assert.Equal(("В", "HW2"), (r[2].Units, r[2].HWAddr));
            Assert.False(r[4].HasRange);
            Assert.Equal(5, r.Count);
            Assert.Equal(5, config.RegCount);

            // Message texts are joined with spaces. Register 4 gets message 1 from the 3-4,7 line,
            // and register 3 has messages 1 and 2.
            Assert.Equal("One Two X", r[4].Messages[1].AsString());
            Assert.Equal(new[] { 1, 2 }, r[3].Messages.Keys);
            Assert.Equal(4, config.MsgCount);

            var controls = config.ControlsPages[0].Controls;
            // The C control on register 2 takes its states from that register's range, one per
            // value:text pair.
            var combo = controls.Single(c => c.displayType == ControlData.DisplayType.Combo);
            Assert.Equal(new[] { (0, "Off"), (1, "On") }, combo.states.Select(s => (s.value, s.text)));
            Assert.Same(r[2], combo.regInfo);
            // The T control on register 3 takes its states from that register's messages. The
            // message starting with ! keeps the mark and gets Color.Red, while the other gets the
            // line's color, 0000FF, as opaque blue.
            var text = controls.Single(c => c.displayType == ControlData.DisplayType.T);
            Assert.Equal(new[] { (1, "One Two X"), (2, "!Alarm") }, text.states.Select(s => (s.value, s.text)));
            Assert.Equal(new[] { Color.FromArgb(255, 0, 0, 255), Color.Red }, text.states.Select(s => s.textColor));

            // A control may have no states at all.
            text.states = null;
            // Process must not throw when a control's states are null.
            new FileInfoPostProcessor(config).Process();
        }

        [Fact]
        public void A_control_line_written_by_Writer_is_read_back_by_Reader()
        {
            var data = new ControlData
            {
                name = "grf", left = 10, top = 20, width = 30, height = 40,
                displayType = ControlData.DisplayType.B, valueDisplayType = ControlData.ValueDisplayType.B2,
                monitorAddress = new BitAddress("5.1"), writeMode = ControlData.WriteMode.Value,
                fontFamily = "Arial", fontSize = 12.5f, foreColor = "00FF00", backColor = "FFFFFF",
                alignment = ControlData.Alignment.Center, hasBorder = true,
                states = new[] { new ControlData.State(1, "img", "text"), new ControlData.State(2, "", "two") }
            };
            // The file's numbers keep a dot where the system's culture writes a comma.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // ru-RU writes 12.5 as 12,5. The finally block restores the thread's culture so that
            // later tests on this thread are unaffected.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            ControlData read;
            try
            {
                // The id passed to Reader, 7, becomes read.id.
                read = Reader.ControlDataFromString(Writer.ControlDataToString(data), 7);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal((7, "grf", 10, 20, 30, 40), (read.id, read.name, read.left, read.top, read.width, read.height));
            Assert.Equal((data.displayType, data.valueDisplayType, data.writeMode), (read.displayType, read.valueDisplayType, read.writeMode));
            // The write and visibility addresses were never set, so both read back as
            // BitAddress.Empty.
            Assert.Equal((data.monitorAddress, BitAddress.Empty, BitAddress.Empty), (read.monitorAddress, read.writeAddress, read.visibilityAddress));
            Assert.Equal(("Arial", 12.5f, "00FF00", "FFFFFF"), (read.fontFamily, read.fontSize, read.foreColor, read.backColor));
            Assert.Equal((ControlData.Alignment.Center, true), (read.alignment, read.hasBorder));
            Assert.Equal(new[] { (1, "img", "text"), (2, "", "two") }, read.states.Select(s => (s.value, s.image, s.text)));

            // A line with too few fields gives null. The unparsable address x throws an exception
            // of exactly type Exception, which is the only type Assert.Throws accepts here.
            Assert.Null(Reader.ControlDataFromString("grf;1;2", 0));
            Assert.Throws<Exception>(() => Reader.ControlDataFromString("grf;1;2;3;4;V;;x;;;;Arial;10;", 0));
        }
    }

    public class ViewTests
    {
        private static ControlData Control(string line) => Reader.ControlDataFromString(line, 0);

        /// <summary>
        /// Builds a named page from control lines, each read with id 0.
        /// </summary>
        private static ControlsPage Page(string name, params string[] lines) =>
            new ControlsPage { Name = name, Controls = lines.Select(Control).ToList() };

        [Fact]
        public void A_control_shows_while_its_visibility_bit_is_set()
        {
            // The label's visibility address 10.3 makes the view watch register 10. 0b0111 has bit
            // 3 clear, so the label hides; 0b1000 sets the bit, so it shows.
            using var view = new View();
            view.CreateControls(Page("p", "grf;1;1;50;20;L;;;;;10.3;Arial;10;000000;0;;Alarm"));
            view.Show();
            var label = view.Controls.OfType<StaticText>().Single();
            Assert.Equal(new[] { 10 }, view.Addresses);
            view.Update(new Dictionary<int, int> { [10] = 0b0111 });
            Assert.False(label.Visible);
            view.DoUpdate(new Dictionary<int, int> { [10] = 0b1000 });
            Assert.True(label.Visible);
        }

        [Fact]
        public void A_B2_combo_shows_two_bits_and_writes_both_from_the_cached_value()
        {
            var writes = new List<WriteSingleEventArgs>();
            using var view = new View((s, a) => writes.Add(a));
            // B2 at 15.2 covers bits 2 and 3. In 0b1001 those bits read 10, value 2, the state
            // Back. Picking index 3, Fault, sends a DoubleBit write of 3 to 15.2.
            view.CreateControls(Page("p", "grf;1;1;90;20;C;B2;15.2;15.2;;;Arial;10;000000;0;;Stop;1;;Fwd;2;;Back;3;;Fault"));
            var combo = view.Controls.OfType<MBView.Controls.ComboBox>().Single();
            view.Update(new Dictionary<int, int> { [15] = 0b1001 });
            Assert.Equal("Back", combo.SelectedItem);

            combo.SelectedIndex = 3;
            // Setting SelectedIndex in code is followed by raising the commit event that a user's
            // pick raises, and that event is what produces the write checked next.
            Ui.Raise(combo, "OnSelectionChangeCommitted");
            Assert.Equal((new BitAddress(15, 2), WriteMode.DoubleBit, 3), (writes[0].Address, writes[0].Mode, writes[0].Value));
            var registers = new TableRegisters();
            registers.Values[15] = 0b1001;
            var mb = new ModBusPlus(new ModBusEmulator(registers));
            // The read fills ModBusPlus's cache, so the write sets bits 2 and 3 of the cached
            // 0b1001 and gives 0b1101.
            mb.Read(1, 15, 1);
            mb.Write(1, writes[0]);
            Assert.Equal(0b1101, registers.Values[15]);
        }

        [Fact]
        public void A_T1_text_prefixes_its_state_and_names_an_unknown_one()
        {
            using var view = new View();
            // T1 prefixes a known state's text with its value, so state 1 shows as 1. !Run. A
            // value with no state, such as 9, shows a fixed caption followed by the number.
            view.CreateControls(Page("p", "grf;1;1;90;20;T;T1;4;;;;Arial;10;000000;0;;Stop;1;;!Run"));
            var text = view.Controls.OfType<Text>().Single();
            view.Update(new Dictionary<int, int> { [4] = 1 });
            Assert.Equal("1. !Run", text.Text);
            view.Update(new Dictionary<int, int> { [4] = 9 });
            Assert.Equal("Состояние 9", text.Text);
            // A batch without the register keeps the value shown.
            view.Update(new Dictionary<int, int> { [5] = 1 });
            Assert.Equal("Состояние 9", text.Text);
        }

        [Fact]
        public void The_input_dialog_lists_the_range_of_a_control_without_states_and_writes_its_value()
        {
            using var form = new RegisterInputForm();
            var values = new List<int>();
            form.ValueChanged += (s, e) => values.Add(form.Value);
            // The control has no states, so the dialog fills its combo from regInfo.Range, one
            // item per pair. Enter in the combo raises ValueChanged with the selected item's
            // value, 1.
            form.SetData(1, new ControlData { writeAddress = new BitAddress(5), regInfo = new RegisterInfo { Range = "0:Off,1:On" } }, RegisterInputForm.InputType.Digital);
            var combo = form.Controls.OfType<System.Windows.Forms.ComboBox>().Single();
            Assert.Equal(new[] { "0:Off", "1:On" }, combo.Items.Cast<string>());
            combo.SelectedIndex = 1;
            Ui.Raise(combo, "OnKeyPress", new System.Windows.Forms.KeyPressEventArgs('\r'));
            Assert.Equal(new[] { 1 }, values);
        }

        [Fact]
        public void Pages_wrap_around_and_report_each_page_set()
        {
            var pagesSet = new List<int>();
            // Every page repeats four controls: an SP button and an SN button that step back and
            // forward, an S button with address 3 that goes to the third page, and a PN text that
            // shows current/total.
            string[] buttons = { "grf;1;1;20;20;S;SP;;;;;Arial;10;000000;0;prev;", "grf;30;1;20;20;S;SN;;;;;Arial;10;000000;0;next;", "grf;60;1;20;20;S;;3;;;;Arial;10;000000;0;third;", "grf;90;1;40;20;PN;;;;;;Arial;10;000000;0;;" };
            var pages = new Dictionary<int, ControlsPage>
            {
                [0] = Page("A", buttons), [1] = Page("B", buttons), [2] = Page("C", buttons)
            };
            // The second callback records each page index the view sets, including page 0 set by
            // CreateControls.
            using var view = new MultiPageView((s, a) => { }, pagesSet.Add);
            view.CreateControls(pages);
            ActionButton Button(int i) => view.Controls.OfType<ActionButton>().ElementAt(i);
            Assert.Equal("1/3", view.Controls.OfType<BaseText>().Single().Text);
            Ui.Raise(Button(0), "OnClick");
            Assert.Equal("3/3", view.Controls.OfType<BaseText>().Single().Text);
            Ui.Raise(Button(1), "OnClick");
            Ui.Raise(Button(1), "OnClick");
            Ui.Raise(Button(2), "OnClick");
            // Trace: start at 0; prev wraps to 2, shown as 3/3; next twice gives 0, then 1; third
            // goes to 2.
            Assert.Equal(new[] { 0, 2, 0, 1, 2 }, pagesSet);
        }
    }
}
