/*
 * Receiver for an empty address set: Receive sends no request and returns a new empty dictionary
 * on each call. Instance creates one shared object on first use, and both ModBusPlus and
 * ReceiverResolver use it.
 */
using System.Collections.Generic;

namespace ModBusPlusComponent.RangeReceivers
{
    // singleton
    public class EmptyReceiver : IReceiver
    {
        private static EmptyReceiver _instance;
        
        public Dictionary<int, int> Receive(ModBusPlus mb, byte slaveID)
        {
            return new Dictionary<int, int>();
        }

        public static EmptyReceiver Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new EmptyReceiver();
                }
                return _instance;
            }
        }
    }
}
