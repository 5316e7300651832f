/*
 * Builds a two-switch calculation in which a sysname direct link from sw1 to node 2 passes through
 * a LinkMapperLinkProvider. It then checks the port-to-port links that each Layer2PortLinkMapper
 * adds. Feature providers give each switch a name, an IP, a bridge id and port/interface maps. The
 * expected strings show the missing port id, ifIndex or ifName of each end being filled in from
 * those maps.
 */
using System.Linq;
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
    public class PortLinkTests
    {
        // port p of switch n has ifIndex n*100+p and name Gin/p
        private static readonly (int, int)[] Ports = Enumerable.Range(1, 8).SelectMany(p => new[] { (1, p), (2, p) }).ToArray();

        /// <summary>
        /// Only the port id is known; the map features supply the ifIndex and ifName.
        /// </summary>
        private static Layer2PortInfo Port(int port) => Layer2PortInfo.MakeFromPortId(PortID.TryCreate(port));

        /// <summary>
        /// Missing parts print as empty text, so a fully unknown port shows as "//".
        /// </summary>
        private static string Text(Layer2PortInfo port) => port.PortId + "/" + port.IfIndex + "/" + port.IfName;

        private static string[] PortLinks(INode node)
        {
            // Links are rendered as "source > target" and sorted, so the order of the mappers does
            // not matter.
            return node.GetLinksOfType<Layer2PortToPortLinkTo>().Select(it => Text(it.SourcePort) + " > " + Text(it.TargetPort)).OrderBy(it => it).ToArray();
        }

        /// <summary>
        /// Each mapper factory is called with the same NodeFactory as the rest of the calculation.
        /// </summary>
        private static System.Collections.Generic.List<INode> Calculate(params System.Func<NodeFactory, ILinkMapper>[] mappers)
        {
            var factory = new NodeFactory();
            var phase = Seed(factory, 1, 2);
            // Node 1, with sysname sw1, gets a direct link to node 2; every mapper attaches its
            // ports to this link.
            var direct = SysnameDirectLinkProvider.CreateByNodeId("names", false, factory, new[] { 1 }, it => Sysname.TryCreate("sw1"), it => Id(2));
            phase.AddDirectLinkProviders(new LinkMapperLinkProvider(direct, mappers.Select(it => it(factory))));
            var features = new[]
            {
                SysNameFeatureProvider.CreateByNodeID(new[] { 1, 2 }, Id, n => Sysname.TryCreate("sw" + n)),
                IpAddressListFeatureProvider.CreateByNodeId(new[] { 1, 2 }, Id, n => Ip("10.0.0." + n)),
                StpBridgeIdFeatureProvider.CreateByNodeId(new[] { 1, 2 }, Id, n => StpBridgeID.Create("800000000000000" + n)),
                PortInterfaceMapFeatureProvider.CreateByNodeId(Ports, it => Id(it.Item1), it => PortID.TryCreate(it.Item2), it => IfIndex.TryCreate(it.Item1 * 100 + it.Item2)),
                InterfaceIndexMapFeatureProvider.CreateByNodeId(Ports, it => Id(it.Item1), it => IfName.TryCreate("Gi" + it.Item1 + "/" + it.Item2), it => IfIndex.TryCreate(it.Item1 * 100 + it.Item2)),
            };
            return Run(factory, phase, features);
        }

        [Fact]
        public void PortMappers_GivePortToPortLinksWithPortsCompletedFromTheMaps()
        {
            var nodes = Calculate(
                factory => Layer2PortLinkMapper.CreateStpBridgeIdToStpBridgeId("stp", factory, new[] { 1 }, it => StpBridgeID.Create("8000000000000001"),
                    it => StpBridgeID.Create("8000000000000002"), it => Port(1), it => Layer2PortInfo.MakeFromIfIndex(IfIndex.TryCreate(202))),
                factory => Layer2PortLinkMapper.CreateIpToIp("lldp", factory, new[] { 1 }, it => Ip("10.0.0.1"), it => Ip("10.0.0.2"),
                    it => Layer2PortInfo.MakeFromIfName(IfName.TryCreate("gi1/3")), it => Port(4)),
                factory => Layer2PortLinkMapper.CreateNodeIdToIp("node", factory, new[] { 1 }, it => Id(1), it => Ip("10.0.0.2"), it => Port(5), it => Port(6)),
                factory => Layer2PortLinkMapper.CreateSysnameToIp("name", factory, new[] { 1 }, it => Sysname.TryCreate("sw1"), it => Ip("10.0.0.2"), it => Port(7), it => Layer2PortInfo.Unknown),
                factory => Layer2PortLinkMapper.CreateIpToIp("unknown far port", factory, new[] { 1 }, it => Ip("10.0.0.1"), it => Ip("10.0.0.2"), it => Port(8), it => Layer2PortInfo.Unknown));

            // The STP mapper supplies port 1 on sw1 and ifIndex 202 on sw2, which the maps
            // complete to 1/101/Gi1/1 and 2/202/Gi2/2. The ifName gi1/3 keeps its own spelling
            // while port 3 and ifIndex 103 come from the maps. An Unknown far end stays as //.
            var expected = new[] { "1/101/Gi1/1 > 2/202/Gi2/2", "3/103/gi1/3 > 4/204/Gi2/4", "5/105/Gi1/5 > 6/206/Gi2/6", "7/107/Gi1/7 > //", "8/108/Gi1/8 > //" };
            Assert.Equal(expected, PortLinks(nodes.Named("sw1")));
            // sw2 is expected to hold the same links with source and target swapped, re-sorted
            // because swapping changes the order.
            Assert.Equal(expected.Select(it => string.Join(" > ", it.Split(" > ").Reverse())).OrderBy(it => it), PortLinks(nodes.Named("sw2")));
            // The port links sit beside the one direct link instead of replacing it.
            Assert.Single(nodes.Named("sw1").GetLinksOfType<Layer2DirectLinkTo>());
        }

        [Fact]
        public void PortMappers_SkipMappingsWithoutKnownPortsOrWithAnotherTarget()
        {
            var nodes = Calculate(
                factory => Layer2PortLinkMapper.CreateIpToIp("unknown ports", factory, new[] { 1 }, it => Ip("10.0.0.1"), it => Ip("10.0.0.2"),
                    it => Layer2PortInfo.Unknown, it => Layer2PortInfo.Make(null, null, null, Maybe.None<PortInterfaceMap>(), Maybe.None<InterfaceIndexMap>())),
                factory => Layer2PortLinkMapper.CreateNodeIdToIp("other target", factory, new[] { 1 }, it => Id(1), it => Ip("10.0.0.9"), it => Port(1), it => Port(2)));

            Assert.Empty(PortLinks(nodes.Named("sw1")));
            Assert.Single(nodes.Named("sw1").GetLinksOfType<Layer2DirectLinkTo>());
        }

        [Fact]
        public void PortInfo_IsSimilarByAnyKnownPartButNeverByAMissingOne()
        {
            // byPort knows only port 1; byIndex knows port 2 and ifIndex 10.
            var byPort = new Layer2PortInfo(PortID.TryCreate(1), null, null);
            var byIndex = new Layer2PortInfo(PortID.TryCreate(2), IfIndex.TryCreate(10), null);

            // One shared, equal part is enough: port 1 matches even though only the other side has
            // ifIndex 99.
            Assert.True(byPort.IsSimilar(new Layer2PortInfo(PortID.TryCreate(1), IfIndex.TryCreate(99), null)));
            Assert.True(byIndex.IsSimilar(new Layer2PortInfo(null, IfIndex.TryCreate(10), IfName.TryCreate("x"))));
            // Interface names match without regard to case.
            Assert.True(new Layer2PortInfo(null, null, IfName.TryCreate("Gi0/1")).IsSimilar(new Layer2PortInfo(null, null, IfName.TryCreate("GI0/1"))));
            // Ports 1 and 2 differ, and byPort has no ifIndex to share, so nothing matches.
            Assert.False(byPort.IsSimilar(byIndex));
            // Two unknown ports share no known part, so Unknown is not similar even to itself.
            Assert.False(Layer2PortInfo.Unknown.IsSimilar(Layer2PortInfo.Unknown));
            Assert.True(Layer2PortInfo.Unknown.IsUnknown());
            Assert.False(byPort.IsSimilar(null));
        }
    }
}
