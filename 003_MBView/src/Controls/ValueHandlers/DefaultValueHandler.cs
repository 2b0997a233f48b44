/*
 * Reads the monitored value from a dictionary of register values keyed by address and stores it in
 * ValueAtMonitorAddress.
 */
using System.Collections.Generic;
using ModBusPlusComponent;

namespace MBView.Controls.ValueHandlers
{
    public class DefaultValueHandler : IValueHandler
    {
        protected readonly BitAddress _writeAddress;
        protected readonly BitAddress _monitorAddress;
        /// <summary>
        /// Stays -1 until the first successful read.
        /// </summary>
        public int ValueAtMonitorAddress { get; private set; } = -1;

        public DefaultValueHandler(BitAddress writeAddress, BitAddress monitorAddress)
        {
            _writeAddress = writeAddress;
            _monitorAddress = monitorAddress;
        }

        public void UpdateValue(Dictionary<int,int> values)
        {
            // Read only when the monitor address converts to true; otherwise the previous value is
            // kept.
            if (_monitorAddress)
            {
                ValueAtMonitorAddress = GetValue(values, _monitorAddress);
            }
        }

        /// <summary>
        /// Throws UpdaterKeyError if key not found, so the last known value is kept
        /// </summary>
        public int GetValueByAddress(Dictionary<int,int> data, int address)
        {
            return data.TryGetValue(address, out var res) ? res : throw new Updaters.UpdaterKeyError(address);
        }

        public int GetValue(Dictionary<int,int> data, BitAddress address)
        {
            // Looks up the whole register, then lets BitAddress.GetValue derive the result from
            // it.
            return address.GetValue(GetValueByAddress(data, address.address));
        }
    }
}
