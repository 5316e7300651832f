/*
 * Runs the engine end to end. One test merges two IP seeds that report the same sysname into one
 * node and checks that a link is stored on both of its ends. The other drives the engine with a
 * provider that never settles and checks that the TopologySettings limits bound both new nodes and
 * feature iterations.
 */
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Actions.DuplicateDetectors;
using ValteMex.Orion.Topology.Framework.Actions.FeatureProviders;
using ValteMex.Orion.Topology.Framework.Actions.LinkProviders;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;
using Xunit;
using static ValteMex.Orion.Topology.Framework.Tests.Network;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    public class TopologyEngineTests
    {
        [Fact]
        public void CalculateTopology_MergesSeedsWithOneSysnameAndStoresLinkOnBothEnds()
        {
            var factory = new NodeFactory();
            var sysnames = new[] { ("10.0.0.1", "sw1"), ("10.0.0.2", "sw1"), ("10.0.0.3", "r1") };
            var phase = TopologyPhase.Create("discovery", 1);
            phase.AddDirectLinkProviders(InitLinkProvider.CreateByIpAddress("seeds", false, factory, sysnames.Select(it => Ip(it.Item1))));
            phase.AddDirectLinkProviders(SysnameDirectLinkProvider.CreateByIpAddress("uplink", false, factory,
                new[] { ("sw1", "10.0.0.3") }, it => Sysname.TryCreate(it.Item1), it => Ip(it.Item2)));
            var sysnameProvider = GenericFeatureProvider.CreateByIpAddressToOneFeature(sysnames, it => Ip(it.Item1), it => Sysname.TryCreate(it.Item2));

            var nodes = Run(factory, phase, new[] { sysnameProvider }, new SysnameDuplicateDetector());

            Assert.Equal(new[] { "r1", "sw1" }, nodes.Select(it => it.Name()).OrderBy(it => it));
            var sw1 = nodes.Named("sw1");
            var r1 = nodes.Named("r1");
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, sw1.Ips());
            Assert.Equal(new[] { "10.0.0.3" }, r1.Ips());
            // The link is checked from both ends: r1 is expected to be sw1's only target, and sw1
            // is expected to be r1's.
            Assert.Equal(new[] { r1.Id }, sw1.LinkedTo<Layer2DirectLinkTo>());
            Assert.Equal(new[] { sw1.Id }, r1.LinkedTo<Layer2DirectLinkTo>());
        }

        [Fact]
        public void CalculateTopology_StopsRunawayProvidersAtTheSettingsLimits()
        {
            var factory = new NodeFactory();
            var runaway = new RunawayProvider(factory);
            var phase = Seed(factory, 1, 2);
            phase.AddDirectLinkProviders(runaway);
            // The limits are set low so the expected counts can be traced: two seeds plus three
            // generated nodes give five.
            var settings = new TopologySettings { MaxIdenticalHashesForNewNodes = 2, MaxNewNodesGeneratedByLinkProvider = 3, MaxIterationForFeatureProviders = 5 };
            // runaway is passed twice, once as a link provider through the phase and once as the
            // only feature provider.
            var configuration = new TopologyConfiguration(factory, new[] { phase }, new IDuplicateDetector[0], new[] { runaway }, settings);

            var nodes = TopologyEngine.Create().CalculateTopology(configuration).Nodes;

            // two empty nodes from the first seed (then the same hash again), one from the second (then the count)
            Assert.Equal(5, nodes.Count());
            // Written as five nodes times the five-iteration limit, because AddFeatures always
            // returns true and so never ends the loop by itself.
            Assert.Equal(5 * 5, runaway.FeatureCalls);
        }

        // proposes an empty node for every seed, again and again, and always claims to add a feature
        private sealed class RunawayProvider : ILinkProvider, IFeatureProvider
        {
            private readonly NodeFactory factory;

            public RunawayProvider(NodeFactory factory)
            {
                this.factory = factory;
            }

            /// <summary>
            /// Counts every AddFeatures call across all nodes.
            /// </summary>
            public int FeatureCalls { get; private set; }

            public bool CanGenerateNodes => true;

            public void Actualize(INode nodeInfo)
            {
            }

            public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo) => new ILinkTo[0];

            /// <summary>
            /// Only nodes carrying a NodeID, which here means the seeds, get a new node; the empty
            /// nodes made here have none, so they never lead to more.
            /// </summary>
            public Maybe<INode> GetNewNode(INode nodeInfo) => nodeInfo.HasFeature(NodeFeatures.NodeID) ? Maybe.Some(factory.Create()) : Maybe.None<INode>();

            public void RejectDuplicate(INode existingNode, INode duplicate)
            {
            }

            public bool AddFeatures(INode node)
            {
                FeatureCalls++;
                // Always reporting a change keeps the feature loop running until
                // MaxIterationForFeatureProviders stops it.
                return true;
            }
        }
    }
}
