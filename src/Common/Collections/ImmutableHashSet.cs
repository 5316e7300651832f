/*
 * A read-only set built once by copying the items into a new HashSet. Duplicates collapse, and
 * later changes to the source sequence are not seen.
 */
using System.Collections.Generic;

namespace ValteMex.Orion.Topology.Framework.Common.Collections
{
    public sealed class ImmutableHashSet<T> : ReadOnlySetWrapper<T>
    {
        public ImmutableHashSet(IEnumerable<T> items)
            : base(new HashSet<T>(items))
        {
        }
    }
}
