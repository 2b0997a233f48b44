/*
 * Turns a snapshot of register values into a control's monitored value.
 */
using System.Collections.Generic;

namespace MBView.Controls
{
    public interface IValueHandler
    {
        int ValueAtMonitorAddress { get; }

        void UpdateValue(Dictionary<int, int> values);
    }
}
