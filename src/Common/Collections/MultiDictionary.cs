/*
 * Maps each key to a hash set of values and creates that set on the key's first add. There is no
 * removal, so every key present has at least one value. Lookups of missing keys return one shared
 * empty set instead of null. Add reports whether the pair was new, and AddRangeAndCheckNew
 * combines those results into one flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Common.Collections
{
    public sealed class MultiDictionary<TKey, TValue>
    {
        /// <summary>
        /// Returned for absent keys so callers never get null. A single instance serves every
        /// dictionary of the same closed generic type.
        /// </summary>
        private static readonly IReadOnlySet<TValue> NoValues = new HashSet<TValue>();
        private readonly Dictionary<TKey, HashSet<TValue>> items = new Dictionary<TKey, HashSet<TValue>>();

        /// <summary>
        /// Returns false when the pair is already present. A null key throws from Dictionary.
        /// </summary>
        public bool Add(TKey key, TValue value)
        {
            HashSet<TValue> values;
            if (!items.TryGetValue(key, out values))
            {
                values = new HashSet<TValue>();
                items.Add(key, values);
            }
            return values.Add(value);
        }

        /// <summary>
        /// A None key drops the pair silently.
        /// </summary>
        public void Add(Maybe<TKey> key, TValue value)
        {
            if (key.HasValue)
            {
                Add(key.Value, value);
            }
        }

        /// <summary>
        /// The pair is skipped if either side is null.
        /// </summary>
        public void AddWithNullCheck(TKey key, TValue value)
        {
            if (key != null && value != null)
            {
                Add(key, value);
            }
        }

        /// <summary>
        /// Whether anything was new is discarded.
        /// </summary>
        public void AddRange<T>(IEnumerable<T> source, Func<T, TKey> getKey, Func<T, TValue> getValue)
        {
            AddRangeAndCheckNew(source, getKey, getValue);
        }

        // returns true if at least one new pair has been added
        public bool AddRangeAndCheckNew<T>(IEnumerable<T> source, Func<T, TKey> getKey, Func<T, TValue> getValue)
        {
            var added = false;
            foreach (var item in source)
            {
                // The non-short-circuit |= makes Add run for every item. For example, (k,a),
                // (k,a), (k,b) on an empty dictionary gives true, false, true, and the method
                // returns true.
                added |= Add(getKey(item), getValue(item));
            }
            return added;
        }

        public bool ContainsKey(TKey key)
        {
            return items.ContainsKey(key);
        }

        public bool DoesNotContainKey(TKey key)
        {
            return !ContainsKey(key);
        }

        public IReadOnlySet<TValue> GetValuesForKey(TKey key)
        {
            HashSet<TValue> values;
            return items.TryGetValue(key, out values) ? values : NoValues;
        }

        public IReadOnlySet<TValue> GetValuesForKey(Maybe<TKey> key)
        {
            return key.HasValue ? GetValuesForKey(key.Value) : NoValues;
        }

        /// <summary>
        /// Takes the union over the keys, so each value appears once. Missing keys contribute
        /// nothing.
        /// </summary>
        public IReadOnlySet<TValue> GetDistinctValuesForSourceKeys(IEnumerable<TKey> keys)
        {
            return new HashSet<TValue>(keys.SelectMany(key => GetValuesForKey(key)));
        }

        /// <summary>
        /// A snapshot copy of the keys, so keys added later are not reflected.
        /// </summary>
        public IReadOnlySet<TKey> GetKeys()
        {
            return items.Keys.ToReadOnlySet();
        }

        /// <summary>
        /// The total number of pairs, summing the sizes of the value sets.
        /// </summary>
        public int GetValuesCount()
        {
            return items.Values.Sum(it => it.Count);
        }

        /// <summary>
        /// Lazy. Adding a new key while this is being enumerated makes Dictionary's enumerator
        /// throw.
        /// </summary>
        public IEnumerable<KeyValuePair<TKey, TValue>> EnumeratePairs()
        {
            return items.SelectMany(pair => pair.Value.Select(value => new KeyValuePair<TKey, TValue>(pair.Key, value)));
        }

        /// <summary>
        /// The log lines are materialized into an array, one "key =&gt; value" string per pair.
        /// </summary>
        public object FormatForPropertyGrid()
        {
            return FormatForLog().ToArray();
        }

        public IEnumerable<string> FormatForLog()
        {
            return EnumeratePairs().Select(it => string.Format("{0} => {1}", it.Key, it.Value));
        }

        public override string ToString()
        {
            return string.Join(", ", FormatForLog());
        }
    }
}
