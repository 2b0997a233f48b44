/*
 * Drives one RegisterControls through register rows loaded from a temp copy of the device file,
 * checking what each row displays and what write each row requests. Row applies a row to the
 * controls and then feeds it a dictionary of register values. The OnWriteValue handler keeps the
 * latest WriteSingleEventArgs in _written, so each test can check the address, mode, value or
 * error that a ValueWrite produced. Every row reuses the same _controls, so a second Row call
 * shows the new state on the object an earlier call returned.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ModBusPlusComponent;
using Modbus_Poll_CS;
using Xunit;
using static ModBusPlusComponent.ModBusPlus;

namespace ModbusPoll.Tests
{
    public class DisplayModeTests
    {
        /// <summary>
        /// RegisterRows is indexed with 0, 2, 3 and 6 below, the rows the device file defines for
        /// these tests.
        /// </summary>
        private readonly MBScanFileInfo _info = MBScanFileInfo.FromFile(Ui.TempFile(MBScanFormTests.DeviceFile));
        /// <summary>
        /// Two labels go to the constructor and the rest are set as properties, giving the rows a
        /// Description and other labels the tests can read back.
        /// </summary>
        private readonly RegisterControls _controls = new RegisterControls(new Label(), new Label())
        {
            RWLabel = new Label(), Index = new Label(), Description = new Label()
        };
        private WriteSingleEventArgs _written;

        public DisplayModeTests()
        {
            // Each requested write replaces _written, so the assertions only ever see the most
            // recent one.
            _controls.OnWriteValue += (s, a) => _written = a;
        }

        private RegisterControls Row(int address, Dictionary<int, int> values)
        {
            var row = _info.RegisterRows[address];
            // Apply binds the row to the controls first, and ValueChanged then shows the values;
            // the shared _controls is returned whichever row was applied.
            row.Apply(_controls, null);
            row.ValueChanged(_controls, values);
            return _controls;
        }

        [Fact]
        public void A_data_row_shows_its_value_and_writes_a_whole_number()
        {
            var row = Row(0, new Dictionary<int, int> { [0] = 12 });
            Assert.Equal(("12", "(V) Number"), (row.Value.Text, row.Description.Text));
            row.ValueWrite("34");
            Assert.Equal((new BitAddress(0), WriteMode.Auto, 34), (_written.Address, _written.Mode, _written.Value));
            // 3.4 is not a whole number, so the write carries an Error.
            row.ValueWrite("3.4");
            Assert.NotNull(_written.Error);
            row.Blank();
            Assert.Equal("", row.Value.Text);
        }

        [Fact]
        public void A_binary_row_shows_and_reads_back_binary_digits()
        {
            // 0x1234 is shown as four groups of four binary digits, high bits first.
            var row = Row(2, new Dictionary<int, int> { [2] = 0x1234 });
            Assert.Equal("0001 0010 0011 0100", row.Value.Text);
            // Reading back accepts spaced groups and fewer than 16 digits: 1 0000 0001 is 0x101.
            row.ValueWrite("1 0000 0001");
            Assert.Equal(0x101, _written.Value);
            // 2 is not a binary digit, so this write fails.
            row.ValueWrite("0000 0002");
            Assert.NotNull(_written.Error);
        }

        [Fact]
        public void A_bit_row_selects_its_bit_and_writes_only_that_bit()
        {
            // Register 3 holds 0b0100, bit 2 set, which the combo shows as index 1. Writing 0 then
            // targets bit 3.2 in SingleBit mode, not the whole word.
            var row = Row(3, new Dictionary<int, int> { [3] = 0b0100 });
            Assert.Equal(1, row.Combo.SelectedIndex);
            row.ValueWrite("0");
            Assert.Equal((new BitAddress(3, 2), WriteMode.SingleBit, 0), (_written.Address, _written.Mode, _written.Value));
            // 0b1011 has bit 2 clear, so the combo returns to index 0.
            row.ValueRead(0b1011);
            Assert.Equal(0, row.Combo.SelectedIndex);
        }

        [Fact]
        public void A_row_hides_while_its_visibility_bit_reads_zero()
        {
            // Row 6's visibility follows register 3. At 0 the row is inactive and both labels are
            // hidden. At 1 they show register 6's value, 9.
            var row = Row(6, new Dictionary<int, int> { [3] = 0, [6] = 9 });
            Assert.False(_info.RegisterRows[6].Active);
            Assert.False(row.Value.Visible || row.Description.Visible);
            Row(6, new Dictionary<int, int> { [3] = 1, [6] = 9 });
            Assert.True(_info.RegisterRows[6].Active);
            Assert.True(row.Value.Visible && row.Description.Visible);
            Assert.Equal("9", row.Value.Text);
        }
    }
}
