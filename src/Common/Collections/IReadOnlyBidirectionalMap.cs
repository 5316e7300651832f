/*
 * The read side of a many-to-many relation: the sets related to one source or to one destination,
 * plus enumeration of all pairs. BidirectionalMap implements it, and its copy constructor reads
 * its source map through it.
 */
using System.Collections.Generic;

namespace ValteMex.Orion.Topology.Framework.Common.Collections
{
    public interface IReadOnlyBidirectionalMap<TSource, TDestination>
    {
        IReadOnlySet<TDestination> GetValuesForSource(TSource source);

        IReadOnlySet<TSource> GetValuesForDestination(TDestination destination);

        IEnumerable<KeyValuePair<TSource, TDestination>> EnumeratePairs();
    }
}
