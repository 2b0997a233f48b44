/*
 * Default display mode for one register row. It shows the row's index and the value read as a
 * plain decimal number, lets the user click the value to edit it, and turns the edited text into a
 * single-register write aimed at that index. RegisterControls runs Apply when the mode is assigned
 * and routes every read and write through it.
 */
using System.Drawing;
using MBView;
using ModBusPlusComponent;
using Modbus_Poll_CS.Layouts;

namespace Modbus_Poll_CS;

class DefaultDisplay : IDisplayMode
{
    private readonly int _index;
    
    public DefaultDisplay(int index)
    {
        _index = index;
    }

    public void Apply(RegisterControls controls)
    {
        // Unlike the hidden layout chosen by SetVisible, this layout keeps the value visible and
        // clickable, and the edit box starts from the current value.
        controls.Layout = DefaultLayout.Layout;
        controls.CanClick = true;
        controls.ClearOnClick = false;
        controls.Value.BackColor = SystemColors.ControlLightLight;
        controls.Index.Text = _index.ToString();
        controls.ToolTip = null;
    }

    public void Blank(RegisterControls controls)
    {
        controls.Value.Text = "";
    }

    public void Compare(RegisterControls controls, RegisterInfo info)
    {
    }

    public void SetVisible(RegisterControls controls, bool state)
    {
        controls.Layout = state ? DefaultLayout.Layout : HiddenLayout.Layout;
    }

    public void ValueRead(RegisterControls controls, int value)
    {
        controls.Value.Text = value.ToString();
    }

    public ModBusPlus.WriteSingleEventArgs ValueWrite(RegisterControls controls, string value)
    {
        // int.Parse throws on text such as "abc" or an empty string; RegisterControls.ValueWrite
        // catches that and reports it as an error event instead of a write.
        return new ModBusPlus.WriteSingleEventArgs()
        {
            Value = int.Parse(value),
            Address = new BitAddress(_index, -1)
        };
    }
}
