/*
 * Adds extension methods for searching lists and sequences, filtering items by position, pairing
 * items with indexes or with a second sequence, and turning pairs into dictionaries. The methods
 * share no state. Several return lazy sequences that do their work only when enumerated. ZipKV and
 * Zip produce pairs that the matching ToDictionary overload can consume.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LinqExtensions
{
    public static class Extensions
    {
        public static int FindIndex<T>(this IList<T> list, Predicate<T> predicate)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            if (predicate == null)
                throw new ArgumentNullException("predicate");

            // Returns the first matching index, so later matches are never reported. For an IList,
            // Count() reads the collection's Count property.
            for (int i = 0; i < list.Count(); i++)
                if (predicate(list[i]))
                    return i;

            return -1;
        }

        public static int Find<T>(this IEnumerable<T> source,
            IEnumerable<T> sequence, int start = 0)
        {
            var n = source.Count();
            var k = sequence.Count();

            for (int i = start; i < n; i++)
            {
                // The source is enumerated again at every position, so it must yield the same
                // items each time. An empty sequence matches at start whenever start is below the
                // count, and a partial run at the end never matches.
                if (source.Skip(i).Take(k).SequenceEqual(sequence))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Deletes every n-th element of collection.
        /// </summary>
        public static IEnumerable<T> DropEvery<T>(this IEnumerable<T> source, int n)
        {
            // The position test is 1-based: with n = 3, indexes 2, 5 and 8 are dropped. With n = 1
            // every item is dropped, and n = 0 throws DivideByZeroException on enumeration.
            return source.Where((_, i) => (i + 1) % n != 0);
        }

        /// <summary>
        /// Returns every n-th element of collection.
        /// </summary>
        public static IEnumerable<T> TakeEvery<T>(this IEnumerable<T> source, int n)
        {
            // This is the complement of DropEvery for the same n: with n = 2 it yields the items
            // at indexes 1, 3 and 5.
            return source.Where((_, i) => (i + 1) % n == 0);
        }

        public static IEnumerable<(int index, T item)> Indexed<T>(this IEnumerable<T> e, int start = 0)
        {
            var i = start;

            foreach (var n in e)
            {
                yield return (i, n);
                // The increment runs after each yield, so an item numbered int.MaxValue is still
                // returned and the next step throws OverflowException.
                i = checked(i + 1);
            }
        }

        /// <summary>
        /// This lets a key-value pair be split in a foreach, as in var (k, v).
        /// </summary>
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }

        public static IEnumerable<KeyValuePair<TKey, TValue>> ZipKV<TKey, TValue>(this IEnumerable<TKey> e,
            IEnumerable<TValue> other)
        {
            // Pairing stops at the end of the shorter sequence.
            return e.Zip(other, (f, s) => new KeyValuePair<TKey, TValue>(f, s));
        }

        public static IEnumerable<(TKey, TValue)> Zip<TKey, TValue>(this IEnumerable<TKey> e,
            IEnumerable<TValue> other)
        {
            return e.Zip(other, (f, s) => (f, s));
        }

        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> e)
        {
            // A duplicate key throws ArgumentException.
            return e.ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<(TKey, TValue)> e)
        {
            return e.ToDictionary(kv => kv.Item1, kv => kv.Item2);
        }
    }
}
