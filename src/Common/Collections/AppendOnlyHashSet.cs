/*
 * Wraps a HashSet and exposes only adding, membership tests, Count and enumeration, so items
 * cannot be removed. Adding an item that is already present changes nothing. Equality comes from
 * the set's default comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ValteMex.Orion.Topology.Framework.Common.Collections
{
    public sealed class AppendOnlyHashSet<TItem> : IAppendOnlyHashSet<TItem>
            where TItem : IEquatable<TItem>
    {
        private readonly HashSet<TItem> items = new HashSet<TItem>();

        public void Add(TItem item)
        {
            items.Add(item);
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(TItem item)
        {
            return items.Contains(item);
        }

        public int Count => items.Count;

        /// <summary>
        /// Only the item count is reported, not the items.
        /// </summary>
        public override string ToString()
        {
            var result = "Items: " + items.Count;
            return result;
        }
    }
}
