using System.Windows.Forms;
using MBView;
using ModBusPlusComponent;

namespace Modbus_Poll_CS;

/// <summary>
/// Display mode for one bit of a register ("N.B"): a combo of 0 and 1, and a choice writes only
/// that bit.
/// </summary>
class BitDisplay : DataDisplay
{
    private static readonly string[] Items = { "0", "1" };
    private readonly int _bit;

    public BitDisplay(RegisterInfo info, int bit) : base(info)
    {
        _bit = bit;
    }

    protected override IControlsLayout Layout => BitLayout.Layout;

    protected override Control ValueControl(RegisterControls controls) => controls.Combo;

    public override void Apply(RegisterControls controls)
    {
        controls.Combo.Items.Clear();
        controls.Combo.Items.AddRange(Items);
        base.Apply(controls);
    }

    public override void Blank(RegisterControls controls)
    {
        controls.Combo.SelectedIndex = -1;
    }

    /// <summary>
    /// Gets the whole register value and selects the state of the addressed bit.
    /// </summary>
    public override void ValueRead(RegisterControls controls, int value)
    {
        int state = new BitAddress(_info.Address.address, _bit).GetValue(value);
        // Leaves the selection alone while the list is open, so a poll does not overwrite the
        // user's pick.
        if (controls.Combo.SelectedIndex != state && !controls.Combo.DroppedDown)
        {
            controls.Combo.SelectedIndex = state;
        }
        MarkFileValue(controls, Items[state]);
    }

    public override ModBusPlus.WriteSingleEventArgs ValueWrite(RegisterControls controls, string value)
    {
        return new ModBusPlus.WriteSingleEventArgs
        {
            Address = new BitAddress(_info.Address.address, _bit),
            Mode = ModBusPlus.WriteMode.SingleBit,
            Value = int.Parse(value)
        };
    }
}
