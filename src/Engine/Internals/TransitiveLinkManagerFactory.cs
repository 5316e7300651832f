/*
 * Builds an undirected adjacency map from every TLink held by the repository's nodes, then answers
 * whether one node can reach another without passing through an excluded node. Reachability comes
 * from a breadth-first search from the start node, cached per (excluded, start) pair. As a result,
 * the map and the cache reflect the repository only as it was when Create ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common.Collections;

namespace ValteMex.Orion.Topology.Framework.Engine.Internals
{
    public static class TransitiveLinkManagerFactory
    {
        // graph of the links of type TLink held by the repository's nodes, in both directions
        public static ITransitiveLinkManager Create<TLink>(INodeRepository repository)
            where TLink : ILinkTo
        {
            var neighbours = new MultiDictionary<NID, NID>();
            foreach (var link in repository.AllNodes().SelectMany(it => it.GetLinksOfType<TLink>()))
            {
                // Each link is stored in both directions, so the search ignores link direction.
                neighbours.Add(link.SourceNodeId, link.TargetNodeId);
                neighbours.Add(link.TargetNodeId, link.SourceNodeId);
            }
            return new TransitiveLinkManager(neighbours);
        }

        private sealed class TransitiveLinkManager : ITransitiveLinkManager
        {
            private readonly MultiDictionary<NID, NID> neighbours;
            private readonly Dictionary<Tuple<NID, NID>, HashSet<NID>> reachableCache = new Dictionary<Tuple<NID, NID>, HashSet<NID>>();

            public TransitiveLinkManager(MultiDictionary<NID, NID> neighbours)
            {
                this.neighbours = neighbours;
            }

            public bool AreTransitivelyConnected(NID excluded, NID start, NID target)
            {
                return GetReachable(excluded, start).Contains(target);
            }

            public bool AreTransitivelyConnectedWithSomeNode(NID excluded, NID start, IReadOnlySet<NID> targets)
            {
                // If start equals excluded, the reachable set holds excluded itself, so it is
                // filtered out here; otherwise start counts when it is among the targets.
                return GetReachable(excluded, start).Any(it => it != excluded && targets.Contains(it));
            }

            private HashSet<NID> GetReachable(NID excluded, NID start)
            {
                var key = Tuple.Create(excluded, start);
                HashSet<NID> reachable;
                if (reachableCache.TryGetValue(key, out reachable))
                {
                    return reachable;
                }

                // The start node is reachable from itself even when it has no links, so a start
                // equal to the target gives true.
                reachable = new HashSet<NID> { start };
                var toVisit = new Queue<NID>(reachable);
                while (toVisit.Count > 0)
                {
                    foreach (var next in neighbours.GetValuesForKey(toVisit.Dequeue()))
                    {
                        // Never stepping onto excluded cuts every path through it; for example,
                        // with links A-B-C and B excluded, C is unreachable from A.
                        if (next != excluded && reachable.Add(next))
                        {
                            toVisit.Enqueue(next);
                        }
                    }
                }
                reachableCache.Add(key, reachable);
                return reachable;
            }
        }
    }
}
