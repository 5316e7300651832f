/*
 * Checks how duplicate detectors collapse nodes that share an identity, and how the surviving node
 * combines the features of the nodes folded into it. Some tests seed nodes by ID and push
 * providers and detectors through the shared Run helper. Others build nodes with NodeFactory and
 * call a detector's Actualize before its DetectDuplicate. The asserts pin which features are
 * united across duplicates and which single values keep the first node's value.
 */
using System.Linq;
using ValteMex.Orion.Topology.Framework.Actions.DuplicateDetectors;
using ValteMex.Orion.Topology.Framework.Actions.FeatureProviders;
using ValteMex.Orion.Topology.Framework.Actions.L3;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using Xunit;
using static ValteMex.Orion.Topology.Framework.Tests.Network;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    public class DuplicateMergeTests
    {
        /// <summary>
        /// Gives each node ID its sysname. Mapping two IDs to the same name is how these tests make
        /// the sysname detector see a duplicate.
        /// </summary>
        private static IFeatureProvider SysnamesById(params (int, string)[] names)
        {
            return SysNameFeatureProvider.CreateByNodeID(names, it => Id(it.Item1), it => Sysname.TryCreate(it.Item2));
        }

        /// <summary>
        /// Gives each node ID one IP address. Repeating an address across IDs lets the IP detector
        /// find a node by it.
        /// </summary>
        private static IFeatureProvider IpsById(params (int, string)[] ips)
        {
            return IpAddressListFeatureProvider.CreateByNodeId(ips, it => Id(it.Item1), it => Ip(it.Item2));
        }

        [Fact]
        public void MergeDuplicates_UnitesListFeaturesAndKeepsFirstSingleValues()
        {
            var factory = new NodeFactory();
            // Each tuple is one node: ID, IP, MAC (also used as its base bridge address and CAM
            // entry), a number used as both port and ifIndex, interface name, STP bridge ID and
            // CDP device ID. The two rows differ in every field, so every united list should end
            // with two items.
            var rows = new[] { (1, "10.0.0.1", "001100000001", 1, "Gi0/1", "8000001100000001", "a.corp"), (2, "10.0.0.2", "001100000002", 2, "Gi0/2", "8000001100000002", "b.corp") };
            var providers = new IFeatureProvider[]
            {
                SysnamesById((1, "sw1"), (2, "sw1")),
                IpsById(rows.Select(it => (it.Item1, it.Item2)).ToArray()),
                MacAddressFeatureProvider.CreateByNodeId(rows, it => Id(it.Item1), it => Mac(it.Item3)),
                BaseBridgeAddressFeatureProvider.CreateByNodeID(rows, it => Id(it.Item1), it => BaseBridgeAddress.Create(it.Item3)),
                CamTableFeatureProvider.CreateByNodeID(rows, it => Id(it.Item1), it => PortID.TryCreate(it.Item4), it => Mac(it.Item3)),
                PortInterfaceMapFeatureProvider.CreateByNodeId(rows, it => Id(it.Item1), it => PortID.TryCreate(it.Item4), it => IfIndex.TryCreate(it.Item4)),
                InterfaceIndexMapFeatureProvider.CreateByNodeId(rows, it => Id(it.Item1), it => IfName.TryCreate(it.Item5), it => IfIndex.TryCreate(it.Item4)),
                StpBridgeIdFeatureProvider.CreateByNodeId(rows, it => Id(it.Item1), it => StpBridgeID.Create(it.Item6)),
                CdpDeviceIDFeatureProvider.CreateByNodeID(rows, it => Id(it.Item1), it => CdpDeviceID.TryCreate(it.Item7)),
                InterfaceAddressListFeatureProvider.CreateByNodeIdFeature(rows, it => Id(it.Item1),
                    it => InterfaceAddressList.FromItem<InterfaceAddressList>(InterfaceAddress.Create(Ip(it.Item2), CidrMask.Create("255.255.255.0"), Maybe.None<IfIndex>()))),
            };

            // Both seeds get the name sw1, so the sysname detector folds node 2 into node 1 and
            // exactly one node remains.
            var nodes = Run(factory, Seed(factory, 1, 2), providers, new SysnameDuplicateDetector());

            var sw1 = Assert.Single(nodes);
            // NodeID and BaseBridgeAddress hold single values, and the merged node keeps node 1's
            // values, not node 2's.
            Assert.Equal(1, sw1.Feature<NodeID>().Value);
            Assert.Equal("001100000001", sw1.Feature<BaseBridgeAddress>().ToString());
            // List-like features are united with node 1's items first, then node 2's.
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, sw1.Ips());
            Assert.Equal(new[] { "001100000001", "001100000002" }, sw1.Feature<MacAddressList>().Texts());
            Assert.Equal(2, sw1.Feature<CamTable>().GetRecordsCount());
            Assert.Equal(2, sw1.Feature<PortInterfaceMap>().GetMapPortToIfIndex().EnumeratePairs().Count());
            Assert.Equal(2, sw1.Feature<InterfaceIndexMap>().GetMapIfIndexToIfName().EnumeratePairs().Count());
            Assert.Equal(2, sw1.Feature<StpBridgeIDList>().Count);
            Assert.Equal(new[] { "a.corp", "b.corp" }, sw1.Feature<CdpDeviceIDList>().Texts());
            Assert.Equal(2, sw1.Feature<InterfaceAddressList>().Count);
        }

        [Fact]
        public void IpAddressDuplicateDetector_FindsANodeByAnAddressItGainedInAMerge()
        {
            var factory = new NodeFactory();
            var providers = new[] { SysnamesById((1, "sw1"), (2, "sw1")), IpsById((1, "10.0.0.1"), (2, "10.0.0.2"), (3, "10.0.0.2")) };

            var nodes = Run(factory, Seed(factory, 1, 2, 3), providers, new SysnameDuplicateDetector(), new IpAddressDuplicateDetector());

            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, Assert.Single(nodes).Ips());
        }

        [Fact]
        public void NodeIdDetectors_LeaveANodeWithNodeIdAlone()
        {
            var factory = new NodeFactory();
            var existing = factory.NewNode(Sysname.TryCreate("sw1"));
            existing.Feature<IpAddressList>().Add(Ip("10.0.0.1"));
            var withNodeId = factory.NewNode(Sysname.TryCreate("sw1"), Id(7));
            withNodeId.Feature<IpAddressList>().Add(Ip("10.0.0.1"));
            var withoutNodeId = factory.NewNode(Sysname.TryCreate("SW1"));
            withoutNodeId.Feature<IpAddressList>().Add(Ip("10.0.0.1"));

            foreach (var detector in new IDuplicateDetector[] { new IpAddressNodeIdDuplicateDetector(), new SysnameNodeIdDuplicateDetector() })
            {
                // Actualize is called first so the detector knows the existing node.
                // DetectDuplicate then returns that node's Id wrapped in a Maybe.
                detector.Actualize(existing);
                Assert.True(detector.DetectDuplicate(withNodeId).IsNone);
                Assert.Equal(existing.Id, detector.DetectDuplicate(withoutNodeId).Value);
            }
        }

        [Fact]
        public void StpBridgeIdDuplicateDetector_ComparesTheFirstSevenBytes()
        {
            var factory = new NodeFactory();
            var detector = new StpBridgeIdDuplicateDetector();
            // The bridge ID is given in dotted form, 8000.0011.0000.0001, so its bytes are 80 00
            // 00 11 00 00 00 01. 80000011000000FF differs only in the eighth byte and matches.
            // 8001001100000001 differs in the second byte and does not match.
            var existing = factory.NewNode(StpBridgeIDList.FromItem<StpBridgeIDList>(StpBridgeID.Create("8000.0011.0000.0001")));
            detector.Actualize(existing);

            Assert.Equal(existing.Id, detector.DetectDuplicate(factory.NewNode(StpBridgeIDList.FromItem<StpBridgeIDList>(StpBridgeID.Create("80000011000000FF")))).Value);
            Assert.True(detector.DetectDuplicate(factory.NewNode(StpBridgeIDList.FromItem<StpBridgeIDList>(StpBridgeID.Create("8001001100000001")))).IsNone);
            // A node with no STP bridge IDs yields None.
            Assert.True(detector.DetectDuplicate(factory.NewNode()).IsNone);
        }
    }
}
