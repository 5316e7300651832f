/*
 * Extension helpers for null-aware equality, null tests, emptiness and counting of sequences, and
 * two dictionary helpers: one detects a conflicting entry and one collects distinct values for
 * several keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Common
{
    public static class CommonExtension
    {
        public static bool IsEqual<T>(this T item, T other)
            where T : IEquatable<T>
        {
            // Null on either side gives false, even when both are null. The reference check skips
            // Equals when both are the same instance.
            return item != null && other != null && (ReferenceEquals(item, other) || item.Equals(other));
        }

        public static bool IsNull<T>(this T item)
        {
            // For a non-nullable value type this is always false. A Nullable without a value gives
            // true.
            return item == null;
        }

        public static bool IsNotNull<T>(this T item)
        {
            return item != null;
        }

        public static bool AnyItems<T>(this IEnumerable<T> items)
        {
            return items.Any();
        }

        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            // Any stops at the first item, so a long or lazy sequence is not read in full.
            return !items.Any();
        }

        public static bool AtLeast<T>(this IEnumerable<T> items, int count)
        {
            // Take limits reading to count items, so AtLeast(3) on ten items reads three. A count
            // of 0 gives true for any sequence, and a negative count gives false.
            return items.Take(count).Count() == count;
        }

        public static int CountEx<T>(this IEnumerable<T> items)
        {
            return items.Count();
        }

        /// <summary>
        /// The capacity only pre-sizes the list; more items still fit.
        /// </summary>
        public static List<T> ToList<T>(this IEnumerable<T> items, int capacity)
        {
            var result = new List<T>(capacity);
            result.AddRange(items);
            return result;
        }

        public static void AddWithNullCheck<T>(this ICollection<T> collection, T item)
        {
            if (item != null)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Only an existing key whose value differs counts as a conflict. A missing key is no
        /// conflict, and two nulls compare equal under the default comparer.
        /// </summary>
        public static bool IsConflict<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            TValue existing;
            return dictionary.TryGetValue(key, out existing) && !EqualityComparer<TValue>.Default.Equals(existing, value);
        }

        /// <summary>
        /// Keys not in the dictionary are skipped, and keys that share a value add it only once.
        /// </summary>
        public static IReadOnlySet<TValue> GetDistinctValuesForKeys<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<TKey> keys)
        {
            var result = new HashSet<TValue>();
            foreach (var key in keys)
            {
                TValue value;
                if (dictionary.TryGetValue(key, out value))
                {
                    result.Add(value);
                }
            }
            return result;
        }
    }
}
