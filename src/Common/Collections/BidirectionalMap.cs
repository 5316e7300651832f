/*
 * Stores a many-to-many relation so it can be queried from either side, by keeping every pair
 * twice: once in a forward MultiDictionary and once reversed. Each add writes both dictionaries,
 * so they hold the same pairs, and the underlying hash sets absorb duplicate pairs. Counting, pair
 * enumeration and formatting read only the forward side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Common.Collections
{
    public sealed class BidirectionalMap<TSource, TDestination> : IReadOnlyBidirectionalMap<TSource, TDestination>
    {
        /// <summary>
        /// The forward index. Counting, enumeration and formatting all read this side.
        /// </summary>
        private readonly MultiDictionary<TSource, TDestination> sourceToDestination = new MultiDictionary<TSource, TDestination>();
        /// <summary>
        /// The reverse index. It is kept in step by AddSourceToDestination and is read only by
        /// lookups by destination.
        /// </summary>
        private readonly MultiDictionary<TDestination, TSource> destinationToSource = new MultiDictionary<TDestination, TSource>();

        public BidirectionalMap()
        {
        }

        /// <summary>
        /// Rebuilds the relation pair by pair through AddSourceToDestination. Each key and value
        /// first passes through its copy function, so the caller decides whether the new map shares
        /// objects or holds clones.
        /// </summary>
        public BidirectionalMap(IReadOnlyBidirectionalMap<TSource, TDestination> map,
            Func<TSource, TSource> copySource, Func<TDestination, TDestination> copyDestination)
        {
            foreach (var pair in map.EnumeratePairs())
            {
                AddSourceToDestination(copySource(pair.Key), copyDestination(pair.Value));
            }
        }

        /// <summary>
        /// Both writes are needed. If a pair were added to only one side, lookups from the other
        /// side would miss it. Adding a pair that already exists changes neither side.
        /// </summary>
        public void AddSourceToDestination(TSource source, TDestination destination)
        {
            sourceToDestination.Add(source, destination);
            destinationToSource.Add(destination, source);
        }

        /// <summary>
        /// A pair with null on either side is skipped silently rather than reaching Dictionary,
        /// which rejects null keys.
        /// </summary>
        public void AddSrcToDestWithNullCheck(TSource source, TDestination destination)
        {
            if (source != null && destination != null)
            {
                AddSourceToDestination(source, destination);
            }
        }

        /// <summary>
        /// Counts pairs, not sources. For example, A→{x,y} plus B→{x} gives 3.
        /// </summary>
        public int GetCount()
        {
            return sourceToDestination.GetValuesCount();
        }

        /// <summary>
        /// An unknown source yields the shared empty set, never null.
        /// </summary>
        public IReadOnlySet<TDestination> GetValuesForSource(TSource source)
        {
            return sourceToDestination.GetValuesForKey(source);
        }

        /// <summary>
        /// A None source yields the empty set.
        /// </summary>
        public IReadOnlySet<TDestination> GetValuesForSource(Maybe<TSource> source)
        {
            return sourceToDestination.GetValuesForKey(source);
        }

        public IReadOnlySet<TSource> GetValuesForDestination(TDestination destination)
        {
            return destinationToSource.GetValuesForKey(destination);
        }

        public IReadOnlySet<TSource> GetValuesForDestination(Maybe<TDestination> destination)
        {
            return destinationToSource.GetValuesForKey(destination);
        }

        /// <summary>
        /// A null destination returns an empty sequence before reaching the reverse dictionary,
        /// whose lookup would throw on a null key.
        /// </summary>
        public IEnumerable<TSource> GetValuesForDestinationWithNullCheck(TDestination destination)
        {
            return destination == null ? Enumerable.Empty<TSource>() : GetValuesForDestination(destination);
        }

        /// <summary>
        /// Duplicates are kept: if sources A and B both map to x, the result holds x twice. The
        /// list is built at call time.
        /// </summary>
        public IEnumerable<TDestination> GetValuesForSourceKeys(IEnumerable<TSource> sources)
        {
            return sources.SelectMany(it => GetValuesForSource(it)).ToList();
        }

        public IEnumerable<TSource> GetValuesForDestinationKeys(IEnumerable<TDestination> destinations)
        {
            return destinations.SelectMany(it => GetValuesForDestination(it)).ToList();
        }

        /// <summary>
        /// Unlike GetValuesForSourceKeys, each destination appears once.
        /// </summary>
        public IReadOnlySet<TDestination> GetDistinctValuesForSourceKeys(IEnumerable<TSource> sources)
        {
            return sourceToDestination.GetDistinctValuesForSourceKeys(sources);
        }

        /// <summary>
        /// Pairs come in dictionary and hash-set enumeration order, which is not insertion order.
        /// </summary>
        public IEnumerable<KeyValuePair<TSource, TDestination>> EnumeratePairs()
        {
            return sourceToDestination.EnumeratePairs();
        }

        public object FormatForPropertyGrid()
        {
            return sourceToDestination.FormatForPropertyGrid();
        }

        public IEnumerable<string> FormatForLog()
        {
            return sourceToDestination.FormatForLog();
        }

        public override string ToString()
        {
            return sourceToDestination.ToString();
        }
    }
}
