/*
 * Row for a single bit of a register: it shows the value through BitDisplay with the address's bit
 * number, and exports to CSV the register value after Address.GetValue instead of the raw number,
 * throwing when the register is missing.
 */
using System;
using System.Collections.Generic;
using MBView;

namespace Modbus_Poll_CS.Rows {
    class PageBitRow : PageRegisterRow {
        public PageBitRow(RegisterInfo info) : base(info) {}

        public override IDisplayMode GetDisplayMode() {
            return new BitDisplay(_info, _info.Address.bit);
        }

        public override string ToCSV(Dictionary<int, int> values) {
            int index = _info.Address.address;
            if (!values.ContainsKey(index)) {
                throw new Exception($"Couldnt find value for register {index}");
            }
            int value = values[index];
            return _info.ToCSV((_info.Address.GetValue(value)).ToString());
        }
    }
}
