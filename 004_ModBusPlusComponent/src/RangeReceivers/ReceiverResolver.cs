/*
 * Turns a set of register addresses into a receiver that reads them in spans no wider than the
 * per-request limit. Addresses are de-duplicated and sorted. No addresses give EmptyReceiver, a
 * spread that fits one request gives a RangeReceiver, and anything wider is split by Seek into
 * ranges for a MultiRangeReceiver. _indexes and _ranges are working state of the latest Resolve
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModBusPlusComponent.RangeReceivers
{
    public class ReceiverResolver
    {
        public const int maxPerRequest = 20;
        private readonly int _maxRequest;
        private List<ushort> _indexes;
        private List<Range> _ranges;

        // index is included, -1 for start of count
        private int _perRequestDiff => _maxRequest - 1;

        public ReceiverResolver(int maxRequest = maxPerRequest)
        {
            _maxRequest = maxRequest;

        }
        
        /// <summary>
        /// Given unsorted index array find ranges to read and return a range receiver
        /// </summary>
        /// <param name="indexes">register addresses</param>
        /// <returns>receiver for the found ranges</returns>
        public IReceiver Resolve(IEnumerable<int> indexes)
        {
            _indexes = indexes.Select(v => (ushort)v).Distinct().ToList();
            // return empty if no indexes
            if(_indexes.Count == 0)
            {
                return EmptyReceiver.Instance;
            }

            _indexes.Sort();
            
            int left = 0;
            int right = _indexes.Count - 1;

            // no need for ranges, return first and the last indexes
            if (_indexes[right] - _indexes[0] <= _perRequestDiff)
            {
                // E.g. with a limit of 20, addresses 3 and 22 differ by 19 and fit one 20-register
                // read.
                return new RangeReceiver(_indexes[0], _indexes[right]);
            }

            _ranges = new List<Range>();
            // Example with a limit of 20 and addresses 0, 5, 30, 31, 60: the left pass takes { 0,
            // 5 } because 30 is 20 or more past 0, the right pass takes { 60, 60 } because 31 is
            // 29 below 60, and the next left pass takes { 30, 31 }. The ranges therefore come out
            // as { 0, 5 }, { 60, 60 }, { 30, 31 }, not in address order.
            Seek(left, right);

            return new MultiRangeReceiver(_ranges.ToArray());
        }

        /// <summary>
        /// Extends a range from _indexes[left] while later addresses stay less than _maxRequest
        /// past it, records the range, and returns the index of the first address left out, or
        /// right + 1 when everything fit.
        /// </summary>
        private int SeekFromLeft(int left, int right)
        {
            ushort startIndex = _indexes[left];
            for (int i = left + 1; i <= right; i++)
            {
                if (_indexes[i] - startIndex >= _maxRequest)
                {
                    ushort endIndex = _indexes[i - 1];
                    _ranges.Add(new Range(startIndex, endIndex));
                    return i;
                }
            }
            _ranges.Add(new Range(_indexes[left], _indexes[right]));
            return right + 1;
        }

        /// <summary>
        /// Mirror of SeekFromLeft, working down from _indexes[right]; returns the index of the
        /// first address left out below the new range, or left - 1 when the rest fit.
        /// </summary>
        private int SeekFromRight(int left, int right)
        {
            ushort startIndex = _indexes[right];
            for (int i = right - 1; i >= left; i--)
            {
                ushort index = _indexes[i];
                if (startIndex - index >= _maxRequest)
                {
                    ushort endIndex = _indexes[i + 1];
                    _ranges.Add(new Range(endIndex, startIndex));
                    return i;
                }
            }
            _ranges.Add(new Range(_indexes[left], _indexes[right]));
            return left - 1;
        }

        /// <summary>
        /// Alternates a left pass and a right pass, narrowing the unprocessed window of indexes
        /// from both ends until it is empty.
        /// </summary>
        private void Seek(int left, int right)
        {
            do
            {
                left = SeekFromLeft(left, right);
                if (left > right)
                {
                    return;
                }

                right = SeekFromRight(left, right);
            }
            // continue till left and right cursors meet
            while (left <= right);
        }
    }
}
