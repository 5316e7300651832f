using System.Linq;
using ValteMex.Orion.Topology.Framework.Actions.DuplicateDetectors;
using ValteMex.Orion.Topology.Framework.Actions.FeatureProviders;
using ValteMex.Orion.Topology.Framework.Actions.LinkProviders;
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
            Assert.Equal(new[] { r1.Id }, sw1.LinkedTo<Layer2DirectLinkTo>());
            Assert.Equal(new[] { sw1.Id }, r1.LinkedTo<Layer2DirectLinkTo>());
        }
    }
}
