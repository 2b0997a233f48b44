/*
 * Reads a two-bit field from the monitored register into ValueAtMonitorAddress, starting at the
 * monitor address's bit.
 */
using System.Collections.Generic;
using ModBusPlusComponent;

namespace MBView.Controls.ValueHandlers
{
    public class DoubleBitValueHandler : IValueHandler
    {
        protected readonly BitAddress _writeAddress;
        protected readonly BitAddress _monitorAddress;
        public int ValueAtMonitorAddress { get; private set; } = -1;

        public DoubleBitValueHandler(BitAddress writeAddress, BitAddress monitorAddress)
        {
            _writeAddress = writeAddress;
            _monitorAddress = monitorAddress;
        }

        public void UpdateValue(Dictionary<int,int> values)
        {
            // Skipped when the monitor address converts to false; the previous value stays.
            if (_monitorAddress)
            {
                var registerValue = GetValueByAddress(values, _monitorAddress.address);
                // The shift and mask keep two bits: register 0b110000 with bit 4 gives 0b11, which
                // is 3.
                ValueAtMonitorAddress = (registerValue >> _monitorAddress.bit) & 0b11;
            }
        }

        /// <summary>
        /// Throws UpdaterKeyError if key not found, so the last known value is kept
        /// </summary>
        public int GetValueByAddress(Dictionary<int,int> data, int address)
        {
            return data.TryGetValue(address, out var res) ? res : throw new Updaters.UpdaterKeyError(address);
        }
    }
}
