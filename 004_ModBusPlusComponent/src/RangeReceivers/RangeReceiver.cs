/*
 * Reads one contiguous block of registers, from _start to _end inclusive, in a single request and
 * returns a new dictionary keyed by absolute address. Addresses lying between the wanted ones are
 * read and returned as well.
 */
using System;
using System.Collections.Generic;

namespace ModBusPlusComponent.RangeReceivers
{
    /// <summary>
    /// request from start to end register
    /// </summary>
    internal class RangeReceiver : IReceiver
    {
        private readonly ushort _start, _end;
        public RangeReceiver(ushort start, ushort end)
        {
            _start = start;
            _end = end;

            // Start greater than end is rejected.
            if(_start > _end)
            {
                throw new ArgumentException("Start must be less or equal to end");
            }
        }

        public Dictionary<int, int> Receive(ModBusPlus mb, byte slaveID)
        {
            ushort start = _start;
            // Start 5 and end 9 give count 5 and keys 5..9.
            ushort count = (ushort)(_end - _start + 1);
            short[] retVal = mb.Read(slaveID, start, count);

            Dictionary<int, int> retTable = new Dictionary<int, int>();
            for(int i = 0; i < retVal.Length; i++)
            {
                retTable.Add(i + start, retVal[i]);
            }

            return retTable;
        }

        public override string ToString()
        {
            return $"{{ {_start}, {_end} }}";
        }
    }
}
