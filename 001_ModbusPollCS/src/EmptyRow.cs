/*
 * Row behaviour for a slot that holds no register: it hides every control and exports a
 * placeholder CSV line. StringRow derives from it.
 */
using System.Collections.Generic;
using MBView;
using ModBusPlusComponent;

namespace Modbus_Poll_CS;

class EmptyRow : IRowDisplay
{
    /// <summary>
    /// One shared instance serves every empty slot.
    /// </summary>
    public static readonly EmptyRow Row = new();

    public virtual void Apply(RegisterControls controls, List<RegisterInfo> infos)
    {
        controls.Visible = false;
    }

    public void ValueChanged(RegisterControls controls, Dictionary<int, int> values)
    {
        
    }

    public virtual string ToCSV()
    {
        // Twelve CSV fields: "reg" followed by eleven empty ones.
        return "reg;;;;;;;;;;;";
    }

    public virtual string ToCSV(Dictionary<int, int> values)
    {
        return ToCSV();
    }

    public RegisterInfo GetInfo()
    {
        return null;
    }

    public void Blank(RegisterControls controls)
    {
    }

    public bool Active => false;
}
