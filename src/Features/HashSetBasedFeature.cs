/*
 * Base for features that are append-only sets of items. Subclasses supply FeatureID, while this
 * class wraps an AppendOnlyHashSet and exposes Add, Contains, Count and enumeration over it, along
 * with formatting and two order-independent hash helpers. The static FromItem and FromRange build
 * a subclass instance through its parameterless constructor and fill it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Features
{
    public abstract class HashSetBasedFeature<T> : IAppendOnlyHashSet<T>, IFeature, IFeatureFormatter
        where T : IEquatable<T>
    {
        private readonly AppendOnlyHashSet<T> items = new AppendOnlyHashSet<T>();

        public abstract int FeatureID { get; }

        /// <summary>
        /// The new() constraint lets these factories create any concrete subclass;
        /// FromItem&lt;CdpEntryItemList&gt;(item) yields a one-item list.
        /// </summary>
        public static TFeature FromItem<TFeature>(T item)
            where TFeature : HashSetBasedFeature<T>, new()
        {
            TFeature value = new TFeature();
            value.Add(item);
            return value;
        }

        public static TFeature FromRange<TFeature>(IEnumerable<T> items)
            where TFeature : HashSetBasedFeature<T>, new()
        {
            TFeature value = new TFeature();
            value.AddRange(items);
            return value;
        }

        public object FormatForPropertyGrid()
        {
            return FormatterExtension.FormatForPropertyGrid(this);
        }

        public IEnumerable<string> FormatForLog()
        {
            return FormatterExtension.FormatForLog(this);
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        /// <summary>
        /// Addition ignores order, so equal sets built in different orders hash alike; items
        /// hashing 3 and 5 give 8.
        /// </summary>
        protected int ComputeHashBySum()
        {
            int hash = 0;
            foreach (var item in items)
            {
                hash += item.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// XOR is also order-independent; items hashing 3 and 5 give 6, and an empty set gives 0 in
        /// both helpers.
        /// </summary>
        protected int ComputeHashByXor()
        {
            int hash = 0;
            foreach (var item in items)
            {
                hash ^= item.GetHashCode();
            }
            return hash;
        }
    }

}
