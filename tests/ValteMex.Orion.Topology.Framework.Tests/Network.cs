/*
 * Shared test helpers. Ip, Mac and Id wrap the value types' TryCreate, so tests get null for bad
 * input. Seed and Run build a phase and a configuration and hand them to TopologyEngine. The
 * extension methods read names, ids, IP lists and link targets back off the resulting nodes.
 * Readers sort their output, so assertions don't depend on the order in which the engine returns
 * nodes or links.
 */
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Actions.LinkProviders;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    // small helpers that build a calculation the way a caller does and read its result
    internal static class Network
    {
        public static IpAddress Ip(string address)
        {
            return IpAddress.TryCreate(address);
        }

        public static MacAddress Mac(string address)
        {
            return MacAddress.TryCreate(address);
        }

        public static NodeID Id(int nodeId)
        {
            return NodeID.TryCreate(nodeId);
        }

        /// <summary>
        /// Makes a phase named "discovery", numbered 1, whose provider seeds one node per given id;
        /// callers add further providers to the returned phase before running it.
        /// </summary>
        public static TopologyPhase Seed(NodeFactory factory, params int[] nodeIds)
        {
            var phase = TopologyPhase.Create("discovery", 1);
            phase.AddDirectLinkProviders(InitLinkProvider.CreateByNodeID("seeds", factory, nodeIds.Select(Id)));
            return phase;
        }

        public static INode NewNode(this NodeFactory factory, params IFeature[] features)
        {
            var node = factory.Create();
            foreach (var feature in features)
            {
                // Each feature is set in array order on the fresh node.
                node.SetFeature(feature);
            }
            return node;
        }

        public static List<INode> Run(NodeFactory factory, TopologyPhase phase,
            IEnumerable<IFeatureProvider> featureProviders, params IDuplicateDetector[] detectors)
        {
            return Run(factory, new[] { phase }, featureProviders, detectors);
        }

        /// <summary>
        /// Uses the four-argument TopologyConfiguration, so default TopologySettings apply; the
        /// nodes are copied into a list so a test can query them more than once.
        /// </summary>
        public static List<INode> Run(NodeFactory factory, TopologyPhase[] phases,
            IEnumerable<IFeatureProvider> featureProviders, params IDuplicateDetector[] detectors)
        {
            var configuration = new TopologyConfiguration(factory, phases, detectors, featureProviders);
            return TopologyEngine.Create().CalculateTopology(configuration).Nodes.ToList();
        }

        public static string Name(this INode node)
        {
            var sysname = node.GetFeature<Sysname>(NodeFeatures.Sysname);
            // Yields null for a node with no Sysname feature instead of throwing.
            return sysname.HasValue ? sysname.Value.ToString() : null;
        }

        public static INode Named(this IEnumerable<INode> nodes, string sysname)
        {
            // Single throws when no node or more than one node has the name, so a failed merge or
            // a missing node fails the test right here.
            return nodes.Single(it => it.Name() == sysname);
        }

        public static INode WithId(this IEnumerable<INode> nodes, int nodeId)
        {
            // Reads every node's NodeID in turn, so use it only where every node carries one.
            return nodes.Single(it => it.GetFeature<NodeID>(NodeFeatures.NodeID).Value.Value == nodeId);
        }

        public static T Feature<T>(this INode node)
        {
            return node.GetFeature<T>().Value;
        }

        public static string[] Texts<T>(this IEnumerable<T> items)
        {
            // Sorting by text makes comparisons independent of insertion order; Ips relies on this
            // for a node's address list.
            return items.Select(it => it.ToString()).OrderBy(it => it).ToArray();
        }

        public static string[] Ips(this INode node)
        {
            return node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value.Texts();
        }

        public static NID[] LinkedTo<TLink>(this INode node) where TLink : ILinkTo
        {
            // Gives the target NID of each link of the chosen type, sorted, for comparison with
            // expected node ids.
            return node.GetLinksOfType<TLink>().Select(it => it.TargetNodeId).OrderBy(it => it).ToArray();
        }
    }
}
