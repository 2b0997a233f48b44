using System;
using MBView;
using ModBusPlusComponent;
using Modbus_Poll_CS.Layouts;

namespace Modbus_Poll_CS;

/// <summary>
/// Display mode for a register marked "b": the value is shown and typed as binary digits in
/// groups of four.
/// </summary>
class BinaryDisplay : DataDisplay
{
    public BinaryDisplay(RegisterInfo info) : base(info)
    {
    }

    protected override IControlsLayout Layout => BinaryLayout.Layout;

    /// <summary>
    /// Reads binary digits, spaces allowed, as Utilities.FormatBinary writes them; empty text or
    /// any other character throws.
    /// </summary>
    public static int ParseBinary(string value) => Convert.ToInt32(value.Replace(" ", ""), 2);

    public override void ValueRead(RegisterControls controls, int value)
    {
        controls.Value.Text = Utilities.FormatBinary(value);
        MarkFileValue(controls, controls.Value.Text);
    }

    public override ModBusPlus.WriteSingleEventArgs ValueWrite(RegisterControls controls, string value)
    {
        return new ModBusPlus.WriteSingleEventArgs
        {
            Value = ParseBinary(value),
            Address = new BitAddress(_info.Address.address, -1)
        };
    }
}
