/*
 * Exposes a set only through the IReadOnlySet members, forwarding each call to the wrapped set.
 * Holders of the wrapper cannot reach the wrapped object, because the field is private. The
 * wrapper keeps a reference rather than a copy, so later changes to the wrapped set show through
 * it. ToReadOnlySet and ImmutableHashSet build it over a fresh HashSet that nothing else holds.
 */
using System.Collections;
using System.Collections.Generic;

namespace ValteMex.Orion.Topology.Framework.Common.Collections
{
    public class ReadOnlySetWrapper<T> : IReadOnlySet<T>
    {
        /// <summary>
        /// The only state. It is never replaced after construction.
        /// </summary>
        private readonly IReadOnlySet<T> set;

        public ReadOnlySetWrapper(IReadOnlySet<T> set)
        {
            // Null is rejected here so that every forwarding member can dereference set without a
            // check.
            ParameterCheck.IsNotNull(set, "set");
            this.set = set;
        }

        public int Count
        {
            get { return set.Count; }
        }

        public bool Contains(T item)
        {
            return set.Contains(item);
        }

        /// <summary>
        /// Strict: equal sets give false.
        /// </summary>
        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            return set.IsProperSubsetOf(other);
        }

        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            return set.IsProperSupersetOf(other);
        }

        public bool IsSubsetOf(IEnumerable<T> other)
        {
            return set.IsSubsetOf(other);
        }

        public bool IsSupersetOf(IEnumerable<T> other)
        {
            return set.IsSupersetOf(other);
        }

        public bool Overlaps(IEnumerable<T> other)
        {
            return set.Overlaps(other);
        }

        public bool SetEquals(IEnumerable<T> other)
        {
            return set.SetEquals(other);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return set.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator is routed to the generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
