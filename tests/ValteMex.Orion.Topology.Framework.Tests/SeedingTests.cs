/*
 * Checks how InitLinkProvider seeds nodes. By IP address, a repeated address yields one node, and
 * node ids are added only when asked for. By node id across two phases, an id that is already
 * seeded is not made again.
 */
using System.Linq;
using ValteMex.Orion.Topology.Framework.Actions.LinkProviders;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using Xunit;
using static ValteMex.Orion.Topology.Framework.Tests.Network;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    public class SeedingTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SeedsByIpAddress_EachGetOwnNodeAndUniqueNodeIdWhenAsked(bool generateUniqueNodeId)
        {
            var factory = new NodeFactory();
            var seeds = new[] { "10.0.0.1", "10.0.0.2", "10.0.0.3", "10.0.0.2", "10.0.0.4", "10.0.0.5" }.Select(Ip);
            var phase = TopologyPhase.Create("seeds", 1);
            phase.AddDirectLinkProviders(InitLinkProvider.CreateByIpAddress("seeds", generateUniqueNodeId, factory, seeds));

            var nodes = Run(factory, phase, new IFeatureProvider[0]);

            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2", "10.0.0.3", "10.0.0.4", "10.0.0.5" }, nodes.SelectMany(it => it.Ips()).OrderBy(it => it));
            var nodeIds = nodes.Select(it => it.GetFeature<NodeID>()).Where(it => it.HasValue).Select(it => it.Value.Value);
            // With generation on, the five nodes get ids 1 to 5; with it off, no node has a NodeID
            // feature.
            Assert.Equal(generateUniqueNodeId ? new[] { 1, 2, 3, 4, 5 } : new int[0], nodeIds.OrderBy(it => it));
        }

        [Fact]
        public void SeedsByNodeId_SkipNodesThatAnEarlierPhaseMade()
        {
            var factory = new NodeFactory();
            var second = TopologyPhase.Create("more seeds", 2);
            // Id(2) repeats within this phase, and Id(1) is also seeded by the phase numbered 1,
            // which is listed second in the array. Expecting exactly ids 1 and 2 shows that both
            // repeats are skipped.
            second.AddDirectLinkProviders(InitLinkProvider.CreateByNodeID("seeds", factory, new[] { Id(1), Id(2), Id(2) }));
            var configuration = new TopologyConfiguration(factory, new ITopologyPhase[] { second, Seed(factory, 1) },
                new IDuplicateDetector[0], new IFeatureProvider[0]);

            var nodes = TopologyEngine.Create().CalculateTopology(configuration).Nodes;

            Assert.Equal(new[] { 1, 2 }, nodes.Select(it => it.Feature<NodeID>().Value).OrderBy(it => it));
        }
    }
}
