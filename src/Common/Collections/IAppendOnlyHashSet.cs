/*
 * A growable set: items can be added, tested and counted, but the interface offers no removal.
 */
using System.Collections.Generic;

namespace ValteMex.Orion.Topology.Framework.Common.Collections
{
    public interface IAppendOnlyHashSet<T> : IEnumerable<T>
    {
        void Add(T item);

        bool Contains(T item);

        int Count { get; }
    }
}
