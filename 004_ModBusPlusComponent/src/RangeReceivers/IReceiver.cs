/*
 * Collects values from one slave into an integer-keyed map through a ModBusPlus instance.
 */
using System.Collections.Generic;

namespace ModBusPlusComponent.RangeReceivers
{
    public interface IReceiver
    {
        Dictionary<int, int> Receive(ModBusPlus mb, byte slaveID);
    }
}
