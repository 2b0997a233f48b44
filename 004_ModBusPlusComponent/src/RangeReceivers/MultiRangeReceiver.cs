/*
 * Reads several inclusive register ranges on each Receive, one request per range, and merges the
 * results into a new dictionary keyed by address. Range holds the two bounds, and its one-argument
 * form covers a single register.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModBusPlusComponent.RangeReceivers
{
    public struct Range
    {
        public readonly ushort start;
        public readonly ushort end;

        public Range(ushort start, ushort end)
        {
            this.start = start;
            this.end = end;
        }

        public Range(ushort item) : this(item, item)
        {
        }

        public override string ToString() => $"{{ {start}, {end} }}";
    }

    public class MultiRangeReceiver : IReceiver
    {
        private readonly Range[] _ranges;

        public Range[] Ranges => _ranges;

        public MultiRangeReceiver(Range[] ranges)
        {
            _ranges = ranges;
        }

        public Dictionary<int, int> Receive(ModBusPlus mb, byte slaveID)
        {
            Dictionary<int, int> retTable = new Dictionary<int, int>();

            foreach(Range range in _ranges)
            {
                ushort start = range.start;
                // Bounds are inclusive: { 10, 12 } reads 3 registers.
                ushort count = (ushort)(range.end - range.start + 1);
                short[] retVal = mb.Read(slaveID, start, count);
                for (int i = 0; i < retVal.Length; i++)
                {
                    // Add throws if two ranges share an address, so the ranges must not overlap.
                    retTable.Add(i + start, retVal[i]);
                }

            }

            return retTable;
        }

        public override string ToString()
        {
            // Each range is prepended, so they print in reverse: ranges { 1, 3 } then { 10, 12 }
            // give { 10, 12 }{ 1, 3 }.
            return _ranges.Aggregate("", (r, s) => $"{s}{r}");
        }
    }
}
