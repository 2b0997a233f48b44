/*
 * Row that shows a title line instead of a register and exports the title in its CSV line.
 */
using System.Collections.Generic;
using System.Drawing;
using MBView;
using ModBusPlusComponent;

namespace Modbus_Poll_CS;

class StringRow : EmptyRow
{
    private readonly string _title;
    
    public StringRow(string title)
    {
        _title = title;
    }

    public override void Apply(RegisterControls controls, List<RegisterInfo> infos)
    {
        // Base Apply hides every control first, so only the description is shown again.
        base.Apply(controls, infos);
        
        controls.Description.Visible = true;
        controls.Description.Text = _title;
        // Aligns the title with the value column.
        controls.Description.Left = controls.Value.Left;
        controls.Description.ForeColor = SystemColors.ControlText;
    }

    public override string ToCSV()
    {
        // Same twelve fields as EmptyRow, with the title placed in the ninth.
        return "reg;;;;;;;;" + _title + ";;;";
    }

    public override string ToCSV(Dictionary<int, int> values)
    {
        return ToCSV();
    }
}
