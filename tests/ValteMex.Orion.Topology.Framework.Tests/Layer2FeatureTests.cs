/*
 * Checks the layer-2 feature providers: base bridge address, STP bridge IDs, CAM table, the
 * port-to-ifIndex map and the ifIndex-to-name map, each keyed by node ID or by an address. In the
 * first test node 1 is reached by ID and node 2 by IP or MAC, so its asserts show that both key
 * paths fill the same features. The second test calls AddFeatures directly. It shows these
 * providers also add addresses from the data row to a node found through the other side of that
 * row.
 */
using System.Linq;
using ValteMex.Orion.Topology.Framework.Actions.FeatureProviders;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using Xunit;
using static ValteMex.Orion.Topology.Framework.Tests.Network;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    public class Layer2FeatureTests
    {
        [Fact]
        public void Layer2Features_AreFilledByNodeIdAndByAddress()
        {
            var factory = new NodeFactory();
            // Tuples are node ID, IP, CAM port and learned MAC. The third row has port -1 and is
            // dropped, because node 1 ends with only one CAM record.
            var cam = new[] { (1, "10.0.0.1", 5, "00000000aa01"), (2, "10.0.0.2", 7, "00000000aa02"), (1, "10.0.0.1", -1, "00000000aa03") };
            // Tuples are node ID, IP, port, ifIndex and interface name. Take(1) feeds node 1 by
            // ID, and Skip(1) feeds node 2 by IP.
            var ports = new[] { (1, "10.0.0.1", 5, 105, "Gi0/5"), (2, "10.0.0.2", 7, 107, "Gi0/7") };
            var providers = new IFeatureProvider[]
            {
                IpAddressListFeatureProvider.CreateByNodeId(new[] { (2, "10.0.0.2") }, it => Id(it.Item1), it => Ip(it.Item2)),
                BaseBridgeAddressFeatureProvider.CreateByNodeID(new[] { (1, "001100000001") }, it => Id(it.Item1), it => BaseBridgeAddress.Create(it.Item2)),
                BaseBridgeAddressFeatureProvider.CreateByIp(new[] { ("10.0.0.1", "001100000001"), ("10.0.0.2", "001100000002") }, it => Ip(it.Item1), it => BaseBridgeAddress.Create(it.Item2)),
                StpBridgeIdFeatureProvider.CreateByNodeId(new[] { (1, "8000001100000001") }, it => Id(it.Item1), it => StpBridgeID.Create(it.Item2)),
                StpBridgeIdFeatureProvider.CreateByIpAddress(new[] { ("10.0.0.2", "8000001100000002") }, it => Ip(it.Item1), it => StpBridgeID.Create(it.Item2)),
                StpBridgeIdFeatureProvider.CreateByMacAddress(new[] { ("001100000002", "8000001100000012") }, it => Mac(it.Item1), it => StpBridgeID.Create(it.Item2)),
                CamTableFeatureProvider.CreateByNodeID(cam.Where(it => it.Item1 == 1), it => Id(it.Item1), it => PortID.TryCreate(it.Item3), it => Mac(it.Item4)),
                CamTableFeatureProvider.CreateByIpAddress(cam.Where(it => it.Item1 == 2), it => Ip(it.Item2), it => PortID.TryCreate(it.Item3), it => Mac(it.Item4)),
                PortInterfaceMapFeatureProvider.CreateByNodeId(ports.Take(1), it => Id(it.Item1), it => PortID.TryCreate(it.Item3), it => IfIndex.TryCreate(it.Item4)),
                PortInterfaceMapFeatureProvider.CreateByIpAddress(ports.Skip(1), it => Ip(it.Item2), it => PortID.TryCreate(it.Item3), it => IfIndex.TryCreate(it.Item4)),
                InterfaceIndexMapFeatureProvider.CreateByNodeId(ports.Take(1), it => Id(it.Item1), it => IfName.TryCreate(it.Item5), it => IfIndex.TryCreate(it.Item4)),
                InterfaceIndexMapFeatureProvider.CreateByIpAddress(ports.Skip(1), it => Ip(it.Item2), it => IfName.TryCreate(it.Item5), it => IfIndex.TryCreate(it.Item4)),
            };

            var nodes = Run(factory, Seed(factory, 1, 2), providers);

            var first = nodes.WithId(1);
            Assert.Equal(new[] { "10.0.0.1" }, first.Ips());
            Assert.Equal("001100000001", first.Feature<BaseBridgeAddress>().ToString());
            Assert.Equal(new[] { "8000001100000001" }, first.Feature<StpBridgeIDList>().Texts());
            Assert.Equal(new[] { "00000000AA01" }, first.Feature<CamTable>().GetAddressesOnPort(PortID.TryCreate(5)).Texts());
            // The -1 row never becomes a record, so node 1 has only the port 5 entry.
            Assert.Equal(1, first.Feature<CamTable>().GetRecordsCount());
            var second = nodes.WithId(2);
            // Node 2 never gets a MAC by ID, so 001100000002 can only come from the IP-keyed
            // providers.
            Assert.Equal(new[] { "001100000002" }, second.Feature<MacAddressList>().Texts());
            Assert.Equal(new[] { "8000001100000002", "8000001100000012" }, second.Feature<StpBridgeIDList>().Texts());
            // Node 2's only CAM row arrives through its IP, so port 7 is its only port.
            Assert.Equal(new[] { PortID.TryCreate(7) }, second.Feature<CamTable>().GetPorts());
            Assert.Equal(new[] { IfIndex.TryCreate(107) }, second.Feature<PortInterfaceMap>().GetMapPortToIfIndex().GetValuesForSource(PortID.TryCreate(7)));
            Assert.Equal(new[] { "Gi0/7" }, second.Feature<InterfaceIndexMap>().GetMapIfIndexToIfName().GetValuesForSource(IfIndex.TryCreate(107)).Texts());
            // Node 1's interface name comes by ID and node 2's by IP, and both land in the same
            // ifIndex-to-name map.
            Assert.Equal(new[] { "Gi0/5" }, first.Feature<InterfaceIndexMap>().GetMapIfIndexToIfName().GetValuesForSource(IfIndex.TryCreate(105)).Texts());
        }

        [Fact]
        public void BridgeAddressAndBridgeIdProviders_ResolveTheNodeFromEitherSide()
        {
            var factory = new NodeFactory();
            // The IP-keyed bridge address provider also works backwards. A node with no IP but a
            // MAC equal to a listed bridge address gets that row's IP. A node whose bridge address
            // is not listed gets nothing.
            var byIp = BaseBridgeAddressFeatureProvider.CreateByIp(new[] { ("10.0.0.1", "001100000001") }, it => Ip(it.Item1), it => BaseBridgeAddress.Create(it.Item2));
            var ownsBridgeMac = factory.NewNode();
            ownsBridgeMac.Feature<MacAddressList>().Add(Mac("001100000001"));
            Assert.True(byIp.AddFeatures(ownsBridgeMac));
            Assert.Equal(new[] { "10.0.0.1" }, ownsBridgeMac.Ips());
            Assert.False(byIp.AddFeatures(factory.NewNode(BaseBridgeAddress.Create("001100000009"))));

            // Two MACs share one bridge ID. A node known by one of them gains the other, and a
            // second call adds nothing.
            var byMac = StpBridgeIdFeatureProvider.CreateByMacAddress(new[] { ("001100000001", "8000001100000001"), ("001100000005", "8000001100000001") },
                it => Mac(it.Item1), it => StpBridgeID.Create(it.Item2));
            var bridge = factory.NewNode();
            bridge.Feature<MacAddressList>().Add(Mac("001100000001"));
            Assert.True(byMac.AddFeatures(bridge));
            Assert.Equal(new[] { "001100000001", "001100000005" }, bridge.Feature<MacAddressList>().Texts());
            Assert.False(byMac.AddFeatures(bridge));

            // Two IPs share one bridge ID, so the node gains 10.0.0.7. It also gains MAC
            // 001100000001, which is the last twelve hex digits of that bridge ID.
            var byIpId = StpBridgeIdFeatureProvider.CreateByIpAddress(new[] { ("10.0.0.1", "8000001100000001"), ("10.0.0.7", "8000001100000001") },
                it => Ip(it.Item1), it => StpBridgeID.Create(it.Item2));
            var managed = factory.NewNode();
            managed.Feature<IpAddressList>().Add(Ip("10.0.0.1"));
            Assert.True(byIpId.AddFeatures(managed));
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.7" }, managed.Ips());
            Assert.Equal(new[] { "001100000001" }, managed.Feature<MacAddressList>().Texts());
        }
    }
}
