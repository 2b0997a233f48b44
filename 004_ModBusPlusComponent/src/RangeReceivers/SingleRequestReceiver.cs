/*
 * Spreads the reads of several ranges over successive Receive calls. Each call reads only the
 * range at the cursor, stores its registers in one dictionary kept for the object's lifetime,
 * advances the cursor and returns that same dictionary. Ranges not read on a call keep the values
 * from their last read, or 0 before their first. ModBusPlus loads ranges with CopyRanges when its
 * addresses resolve to several ranges and empties the values on Close through Clear.
 */
using System;
using System.Collections.Generic;

namespace ModBusPlusComponent.RangeReceivers
{
    /// <summary>
    /// MultiRange receiver wrapper witch sends only one request per readout session: 1 range per readout
    /// this is the most optimal receiver in the library uses table to store values and does not create new dictionary for each readout
    /// </summary>
    public class SingleRequestReceiver : IReceiver
    {
        /// <summary>
        /// Index of the range the next Receive reads; it wraps back to 0 after the last range.
        /// </summary>
        private int _curRange;

        /// <summary>
        /// The same instance is returned from every Receive, so callers holding it see later
        /// updates.
        /// </summary>
        private readonly Dictionary<int, int> _values;
        
        private Range[] _ranges;

        private bool _needRequestAll = true;
        
        public SingleRequestReceiver()
        {
            _needRequestAll = false;
            _values = new Dictionary<int, int>();
            _ranges = new Range[0];
        }

        public void CopyRanges(Range[] ranges)
        {
            // The ranges are copied, so later changes to the caller's array do not affect this
            // receiver, and the cursor restarts at the first range.
            _ranges = new Range[ranges.Length];
            _curRange = 0;
            Array.Copy(ranges, _ranges, ranges.Length);        
            
            // add each register to _values hashset
            for (int i = 0; i < _ranges.Length; i++)
            {
                Range range = _ranges[i];
                ushort start = range.start;
                ushort count = (ushort)(range.end - range.start + 1);

                for (int j = 0; j < count; j++)
                {
                    // Existing entries are kept, so addresses already read keep their last value,
                    // and entries outside the new ranges are not removed.
                    if(_values.ContainsKey(j + start) == false)
                    {
                        _values[ j + start ] = 0;
                    }
                }
            }
        }

        public Dictionary<int, int> Receive(ModBusPlus mb, byte slaveID)
        {
            Update(mb, slaveID);

            // With 3 ranges the cursor runs 0, 1, 2, 0 and so on, so each range is refreshed once
            // every 3 calls.
            _curRange = (_curRange + 1) % _ranges.Length;
            return _values;
        }

        private void Update(ModBusPlus mb, byte slaveID)
        {
            Range range = _ranges[_curRange % _ranges.Length];

            ushort start = range.start;
            ushort count = (ushort)(range.end - range.start + 1);
            // A failed read throws before the cursor advances, so the next call retries the same
            // range.
            short[] retVal = mb.Read(slaveID, start, count);

            for (int i = 0; i < retVal.Length; i++)
            {
                _values[i + start] = retVal[i];
            }
        }

        private void UpdateAll(ModBusPlus mb, byte slaveID)
        {
            for (int n = 0; n < _ranges.Length; n++)
            {
                // read each range of registers
                Range range = _ranges[n];
                ushort start = range.start;
                ushort count = (ushort)(range.end - range.start + 1);
                short[] retVal = mb.Read(slaveID, start, count);
                for (int i = 0; i < retVal.Length; i++)
                {
                    _values[i + start] = retVal[i];
                }
            }
        }

        public void Clear()
        {
            // Only the values are dropped; the ranges and the cursor stay, and the next Receive
            // refills just the range it reads.
            _values.Clear();
        }
    }
}
