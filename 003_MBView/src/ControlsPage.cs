/*
 * One page of controls, named and indexed by its "pag" configuration line.
 */
using System.Collections.Generic;

namespace MBView
{
    public class ControlsPage
    {
        public string Name { get; set; }
        public int Index { get; set; }

        public List<ControlData> Controls { get; set; }
    }
}
