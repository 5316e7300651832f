/*
 * Engine helpers: run an action on each item, read a dictionary value or get null, and add to an
 * append-only set while reporting growth by comparing Count before and after.
 */
using System;
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common.Collections;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public static class EngineExtension
    {
        public static void ForEachItem<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// The class constraint allows null to stand for a missing key.
        /// </summary>
        public static TValue GetValueOrNull<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
            where TValue : class
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : null;
        }

        // returns true if at least one new item has been added
        public static bool AddRange<T>(this IAppendOnlyHashSet<T> set, IEnumerable<T> items)
        {
            // Growth is judged by count, so items already in the set do not count. For a set {a},
            // adding a and b returns true, and adding a alone returns false.
            var initialCount = set.Count;
            foreach (var item in items)
            {
                set.Add(item);
            }
            return set.Count != initialCount;
        }

        // returns true if the item has been added
        public static bool AddAndCheck<T>(this IAppendOnlyHashSet<T> set, T item)
        {
            // Relies on Add ignoring duplicates rather than throwing.
            var initialCount = set.Count;
            set.Add(item);
            return set.Count != initialCount;
        }
    }
}
