using System;
using MBView;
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

    protected override string Format(int value) => Utilities.FormatBinary(value);

    protected override int Parse(string value) => ParseBinary(value);
}
