/*
 * Binds a combo box to a register in both directions. When the user commits a selection, the value
 * of the matching configured state is raised as a write. On each poll the selection moves to match
 * the monitored value.
 */
using System;
using System.Windows.Forms;
using static ModBusPlusComponent.ModBusPlus;

namespace MBView.Controls.Updaters
{
    internal class ComboBoxUpdater : AStatefulControlUpdater
    {
        public ComboBoxUpdater(View view, ControlData data, Controls.ComboBox control) : base(view, data, control)
        {
            control.SelectionChangeCommitted += Control_SelectionChangeCommitted;
        }

        private void Control_SelectionChangeCommitted(object sender, EventArgs e)
        {
            var idx = Combo.SelectedIndex;
            if (idx == -1) return;

            // The item index doubles as an index into _data.states, so this relies on the list
            // holding the states in the same order.
            var value = _data.states[idx].value;
            // B2 registers are written as a double bit and all others as a single bit.
            Write(_data.valueDisplayType == ControlData.ValueDisplayType.B2 ? WriteMode.DoubleBit : WriteMode.SingleBit, value);
        }

        private Controls.ComboBox Combo => _control as Controls.ComboBox;

        protected override void OnSetVisibility(bool state)
        {
            Control.Visible = state;
        }

        protected override void OnValueUpdated(int value)
        {
            Combo.SetState(value);
        }

        public override void Dispose()
        {
            Combo.SelectionChangeCommitted -= Control_SelectionChangeCommitted;
            base.Dispose();
        }
    }
}
