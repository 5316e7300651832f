/*
 * Builds a small sample network from in-memory tables, runs the topology engine over it and prints
 * each resulting node with its outgoing links. The seed, CDP and CAM link providers run in the
 * "discovery" phase with order 1, and the layer-3 subnet provider runs in the "subnets" phase with
 * order 2. Feature providers attach names, IP and MAC addresses, CDP ids, CAM entries, interface
 * addresses and routes to nodes, matched by node id or by sysname. The last two feature providers
 * take no input table. The factory, phases, providers and an empty duplicate-detector list all go
 * into one TopologyConfiguration.
 */
using System;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Actions.FeatureProviders;
using ValteMex.Orion.Topology.Framework.Actions.L3;
using ValteMex.Orion.Topology.Framework.Actions.LinkProviders;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Example
{
    // router r1 serves two subnets; switch sw1 sees r1 and sw2 by CDP; sw2 sees hosts pc1 and srv1 in its CAM table
    public static class Program
    {
        /// <summary>
        /// Node 1 (r1) has two rows with the same MAC, one for each subnet address. So providers
        /// keyed by node id get two rows for it: the IP list and MAC providers receive both rows,
        /// while the sysname provider gets only the first row after the GroupBy.
        /// </summary>
        private static readonly (int NodeId, string Name, string Ip, string Mac)[] Devices =
        {
            (1, "r1", "10.0.0.1", "00000c000001"), (1, "r1", "10.1.0.1", "00000c000001"), (2, "sw1", "10.0.0.2", "00000c000002"),
            (3, "sw2", "10.0.0.3", "00000c000003"), (4, "pc1", "10.1.0.10", "00505600000a"), (5, "srv1", "10.1.0.20", "005056000014"),
        };

        /// <summary>
        /// The reporting device is named by its CDP device id, and the neighbour is named by
        /// sysname. The CDP id provider gives sw1 the id "sw1" + ".corp", which is exactly the
        /// string used here.
        /// </summary>
        private static readonly (string Device, string Neighbour)[] CdpNeighbours = { ("sw1.corp", "r1"), ("sw1.corp", "sw2") };

        /// <summary>
        /// Switch node 3 (sw2) learned the MACs of nodes 4 (pc1) and 5 (srv1), on ports 5 and 6.
        /// </summary>
        private static readonly (int Switch, int Port, string Mac)[] CamTable = { (3, 5, "00505600000a"), (3, 6, "005056000014") };

        /// <summary>
        /// Both /24 subnets are marked local to node 1, and the subnet address doubles as the
        /// route's next-hop address.
        /// </summary>
        private static readonly (int NodeId, string Subnet, bool IsLocal)[] Routes = { (1, "10.0.0.0", true), (1, "10.1.0.0", true) };

        public static void Main()
        {
            var factory = new NodeFactory();
            // One /24 mask is shared by every interface address and every route subnet below.
            var mask = CidrMask.Create("255.255.255.0");
            var discovery = TopologyPhase.Create("discovery", 1);
            // Distinct collapses node 1's two rows, so the seeds are exactly ids 1 to 5.
            discovery.AddDirectLinkProviders(InitLinkProvider.CreateByNodeID("seeds", factory, Devices.Select(it => NodeID.TryCreate(it.NodeId)).Distinct()));
            discovery.AddDirectLinkProviders(CdpDirectLinkProvider.CreateBySysname("cdp", false, factory, CdpNeighbours,
                it => CdpDeviceID.TryCreate(it.Device), it => Sysname.TryCreate(it.Neighbour)));
            discovery.AddDirectLinkProviders(CamLinkProvider.Create("cam"));
            var subnets = TopologyPhase.Create("subnets", 2);
            // The predicate accepts every node.
            subnets.AddDirectLinkProviders(Layer3SubnetLinkProvider.Create(it => true, false));

            var features = new[]
            {
                SysNameFeatureProvider.CreateByNodeID(Devices.GroupBy(it => it.NodeId).Select(it => it.First()), it => NodeID.TryCreate(it.NodeId), it => Sysname.TryCreate(it.Name)),
                IpAddressListFeatureProvider.CreateByNodeId(Devices, it => NodeID.TryCreate(it.NodeId), it => IpAddress.TryCreate(it.Ip)),
                MacAddressFeatureProvider.CreateByNodeId(Devices, it => NodeID.TryCreate(it.NodeId), it => MacAddress.TryCreate(it.Mac)),
                CdpDeviceIDFeatureProvider.CreateBySysname(new[] { "sw1" }, it => CdpDeviceID.TryCreate(it + ".corp"), Sysname.TryCreate),
                CamTableFeatureProvider.CreateByNodeID(CamTable, it => NodeID.TryCreate(it.Switch), it => PortID.TryCreate(it.Port), it => MacAddress.TryCreate(it.Mac)),
                InterfaceAddressListFeatureProvider.CreateByNodeIdFeature(Devices, it => NodeID.TryCreate(it.NodeId), it => InterfaceAddressList.FromItem<InterfaceAddressList>(
                    InterfaceAddress.Create(IpAddress.TryCreate(it.Ip), mask, Maybe.None<IfIndex>()))),
                RouteTableEntryListFeatureProvider.CreateByNodeIdFeature(Routes, it => NodeID.TryCreate(it.NodeId), it => RouteTableEntryList.FromItem<RouteTableEntryList>(
                    RouteTableEntry.Create(Subnet.Create(IpAddress.TryCreate(it.Subnet), mask), IpAddress.TryCreate(it.Subnet), IfIndex.TryCreate(1), it.IsLocal))),
                SubnetGatewayFeatureProvider.CreateFromRouteTableEntryList(),
                SubnetMembershipFeatureProvider.CreateFromInterfaceAddressList(),
            };
            // The duplicate-detector array is empty, so no duplicate detection is configured.
            var configuration = new TopologyConfiguration(factory, new ITopologyPhase[] { discovery, subnets }, new IDuplicateDetector[0], features);

            // Sorting by the NodeID value gives a stable print order. A node without a NodeID
            // feature makes Maybe.Value throw here.
            var nodes = TopologyEngine.Create().CalculateTopology(configuration).Nodes.OrderBy(it => it.GetFeature<NodeID>().Value.Value).ToList();

            // Single throws if a link target is missing from the computed nodes or matches more
            // than one of them. Value throws if the target has no Sysname.
            Func<NID, string> nameOf = id => nodes.Single(it => it.Id == id).GetFeature<Sysname>().Value.ToString();
            foreach (var node in nodes)
            {
                // Each Value call throws InvalidOperationException if the node lacks that feature.
                Console.WriteLine("NodeID {0} {1} [{2}]", node.GetFeature<NodeID>().Value, node.GetFeature<Sysname>().Value, node.GetFeature<IpAddressList>().Value);
                foreach (var link in node.GetLinksOfType<ILinkTo>())
                {
                    // The runtime type name shows which link class produced the entry.
                    Console.WriteLine("    {0} -> {1}", link.GetType().Name, nameOf(link.TargetNodeId));
                }
            }
        }
    }
}
