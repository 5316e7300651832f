using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Actions.FeatureProviders;
using ValteMex.Orion.Topology.Framework.Actions.LinkFilters;
using ValteMex.Orion.Topology.Framework.Actions.LinkProviders;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;
using Xunit;
using static ValteMex.Orion.Topology.Framework.Tests.Network;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    /// <summary>
    /// Each test builds a small network and checks which CAM-based links survive a given filter.
    /// </summary>
    public class CamLinkTests
    {
        // node n is "swn" (n < 10) or "hn" with 10.0.0.n and MAC n; uplinks are port-to-port links found in a first phase
        private sealed class Lab
        {
            /// <summary>
            /// Extra node numbers to create even when no link or CAM entry names them.
            /// </summary>
            public readonly List<int> Nodes = new List<int>();
            /// <summary>
            /// Items are (source node, source port, target node, target port).
            /// </summary>
            public readonly List<(int, int, int, int)> Uplinks = new List<(int, int, int, int)>();
            /// <summary>
            /// Items are (switch, port, MAC number). The MAC is printed as 12 hex digits, so 11
            /// becomes 00000000000b.
            /// </summary>
            public readonly List<(int, int, int)> Cam = new List<(int, int, int)>();
            /// <summary>
            /// Items are (node, MAC number), giving a node a MAC besides its own, for example two
            /// hosts sharing 99.
            /// </summary>
            public readonly List<(int, int)> ExtraMacs = new List<(int, int)>();
            public readonly List<IFeatureProvider> Features = new List<IFeatureProvider>();
            public readonly List<ILinkProvider> FirstPhaseLinks = new List<ILinkProvider>();

            public static string NameOf(int n) => n < 10 ? "sw" + n : "h" + n;

            public List<INode> Run(params Func<NodeFactory, INewLinksFilter>[] filters)
            {
                // Numbers of 90 and above are MACs with no node of their own, so they never become
                // nodes.
                var nodes = Uplinks.SelectMany(it => new[] { it.Item1, it.Item3 }).Concat(Cam.Select(it => it.Item1)).Concat(Cam.Select(it => it.Item3))
                    .Concat(ExtraMacs.Select(it => it.Item1)).Concat(Nodes).Where(it => it < 90).Distinct().ToArray();
                var factory = new NodeFactory();
                var first = Seed(factory, nodes);
                // Uplinks resolve the source by sysname and the target by id. The mapper then
                // attaches both ports through the 10.0.0.n addresses.
                var direct = SysnameDirectLinkProvider.CreateByNodeId("uplinks", false, factory, Uplinks, it => Sysname.TryCreate(NameOf(it.Item1)), it => Id(it.Item3));
                first.AddDirectLinkProviders(new LinkMapperLinkProvider(direct, new[] { Layer2PortLinkMapper.CreateNodeIdToIp("uplinks", factory, Uplinks,
                    it => Id(it.Item1), it => Ip("10.0.0." + it.Item3), it => Port(it.Item2), it => Port(it.Item4)) }));
                FirstPhaseLinks.ForEach(first.AddDirectLinkProviders);
                // CAM links and their filters sit in the second phase, after the first phase has
                // found the uplinks. Filters are added in the order given.
                var second = TopologyPhase.Create("cam", 2);
                second.AddDirectLinkProviders(CamLinkProvider.Create("cam"));
                foreach (var filter in filters)
                {
                    second.AddNewLinkFilter(filter(factory));
                }
                var features = new[]
                {
                    SysNameFeatureProvider.CreateByNodeID(nodes, Id, it => Sysname.TryCreate(NameOf(it))),
                    IpAddressListFeatureProvider.CreateByNodeId(nodes, Id, it => Ip("10.0.0." + it)),
                    MacAddressFeatureProvider.CreateByNodeId(nodes.Select(it => (it, it)).Concat(ExtraMacs), it => Id(it.Item1), it => Mac(it.Item2.ToString("x12"))),
                    CamTableFeatureProvider.CreateByNodeID(Cam, it => Id(it.Item1), it => PortID.TryCreate(it.Item2), it => Mac(it.Item3.ToString("x12"))),
                }.Concat(Features);
                return Network.Run(factory, new[] { first, second }, features);
            }
        }

        /// <summary>
        /// Only PortId is set; IfIndex and IfName are filled only where a node supplies the maps.
        /// </summary>
        private static Layer2PortInfo Port(int port) => Layer2PortInfo.MakeFromPortId(PortID.TryCreate(port));

        /// <summary>
        /// Renders each link as "source:port&gt;target", with "proxy" for unnamed nodes. A missing
        /// port prints as nothing, as in "proxy:&gt;h11". The list is sorted so link order does not
        /// matter.
        /// </summary>
        private static string[] CamLinks(List<INode> nodes)
        {
            return nodes.SelectMany(node => node.GetLinksOfType<Layer2CamBasedLinkTo>().Select(it =>
                    (node.Name() ?? "proxy") + ":" + it.SourcePort.PortId + ">" + (nodes.Single(n => n.Id == it.TargetNodeId).Name() ?? "proxy")))
                .OrderBy(it => it).ToArray();
        }

        [Fact]
        public void CamLinkProvider_LinksSwitchPortsToTheOwnersOfTheMacsItSees()
        {
            var lab = new Lab();
            // 92 is sw2's base bridge address, giving the link to sw2. 93 belongs to no node, so
            // it gives no link.
            lab.Cam.AddRange(new[] { (1, 5, 11), (1, 1, 92), (1, 6, 93) });
            lab.Features.Add(GenericFeatureProvider.CreateByIpAddressToOneFeature(new[] { 2 }, it => Ip("10.0.0." + it), it => BaseBridgeAddress.Create(92.ToString("x12"))));
            // Port 5 maps to ifIndex 105 and that to "Gi0/5", so the CAM link's port gets its
            // IfName filled in.
            lab.Features.Add(PortInterfaceMapFeatureProvider.CreateByNodeId(new[] { 1 }, Id, it => PortID.TryCreate(5), it => IfIndex.TryCreate(105)));
            lab.Features.Add(InterfaceIndexMapFeatureProvider.CreateByNodeId(new[] { 1 }, Id, it => IfName.TryCreate("Gi0/5"), it => IfIndex.TryCreate(105)));
            lab.Nodes.Add(2);

            var nodes = lab.Run();

            Assert.Equal(new[] { "sw1:1>sw2", "sw1:5>h11" }, CamLinks(nodes));
            var toHost = nodes.Named("sw1").GetLinksOfType<Layer2CamBasedLinkTo>().Single(it => it.TargetMac.Equals(Mac("00000000000b")));
            Assert.Equal("Gi0/5", toHost.SourcePort.IfName.ToString());
            Assert.Equal(new[] { nodes.Named("sw1").Id }, nodes.Named("h11").LinkedTo<Layer2CamBasedFromLinkTo>());
        }

        [Fact]
        public void ByLowestId_KeepsOnlyTheLinkFromTheLowestSource()
        {
            var lab = new Lab();
            // h11 is seen from sw1 and sw2; only the link from sw1, the lower id, stays.
            lab.Cam.AddRange(new[] { (1, 5, 11), (2, 5, 11), (2, 6, 12) });

            Assert.Equal(new[] { "sw1:5>h11", "sw2:6>h12" }, CamLinks(lab.Run(it => Layer2CamBasedLinksFilter.CreateByLowestId())));
        }

        [Fact]
        public void BySharedPort_RemovesLinksSeenOnAnUplinkPortAndCanKeepTheLastOne()
        {
            var lab = new Lab();
            lab.Uplinks.Add((1, 1, 2, 1));
            // h11 is seen on uplink port sw1:1 and on sw2:5. h12 is seen only on the uplink, so it
            // survives only with KeepAtLeastOne.
            lab.Cam.AddRange(new[] { (1, 1, 11), (2, 5, 11), (1, 1, 12) });

            Assert.Equal(new[] { "sw2:5>h11" }, CamLinks(lab.Run(it => Layer2CamBasedLinksFilter.CreateBySharedPort())));
            Assert.Equal(new[] { "sw1:1>h12", "sw2:5>h11" }, CamLinks(lab.Run(it => Layer2CamBasedLinksFilter.CreateBySharedPortAndKeepAtLeastOne())));
        }

        [Fact]
        public void BySharedPortWithDirectLink_RemovesLinksOfHostsSeenBehindTheUplinkAndCanKeepTheLastOne()
        {
            var lab = new Lab();
            lab.Uplinks.AddRange(new[] { (1, 1, 2, 1), (2, 2, 3, 1) });
            // h13 is seen only on uplink ports, sw1:1 and sw2:1. The keep-one variant keeps sw2:1
            // for it.
            lab.Cam.AddRange(new[] { (1, 1, 11), (2, 5, 11), (1, 1, 12), (3, 5, 12), (1, 1, 13), (2, 1, 13) });

            Assert.Equal(new[] { "sw2:5>h11", "sw3:5>h12" }, CamLinks(lab.Run(it => Layer2CamBasedLinksFilter.CreateBySharedPortWithDirectLink())));
            Assert.Equal(new[] { "sw2:1>h13", "sw2:5>h11", "sw3:5>h12" }, CamLinks(lab.Run(it => Layer2CamBasedLinksFilter.CreateBySharedPortWithDirectLinkAndKeepAtLeastOne())));
        }

        [Fact]
        public void TransitiveFilters_RemoveLinksToSwitchesReachedThroughTheUplink()
        {
            var lab = new Lab();
            lab.Uplinks.AddRange(new[] { (1, 1, 2, 1), (2, 2, 3, 1), (1, 2, 4, 1) });
            lab.Cam.AddRange(new[] { (1, 1, 3), (1, 1, 11), (1, 1, 4) });

            // sw4 hangs on another port of sw1, so the uplink reaches it only through sw1 itself
            Assert.Equal(new[] { "sw1:1>h11", "sw1:1>sw4" }, CamLinks(lab.Run(it => Layer2CamBasedLinksFilter.CreateBySharedPortWithDirectLinkTransitively())));
            // a direct neighbour of the target is itself a path to the source
            Assert.Equal(new[] { "sw1:1>h11" }, CamLinks(lab.Run(it => Layer2CamBasedLinksFilter.CreateByFoundPathViaDirectLinks())));
        }

        [Fact]
        public void MovingLinksToVirtualNode_PutsAProxyBetweenAnAccessPortAndItsHosts()
        {
            var lab = new Lab();
            lab.Uplinks.Add((1, 1, 2, 1));
            // Port 7 sees two hosts and gets a proxy. The uplink port 1 and port 5, which sees a
            // single host, keep direct links.
            lab.Cam.AddRange(new[] { (1, 7, 11), (1, 7, 12), (1, 1, 13), (1, 1, 14), (1, 5, 15) });

            var nodes = lab.Run(factory => Layer2CamBasedLinksFilter.CreateMovingLinksToVirtualNode(factory));

            Assert.Equal(new[] { "proxy:>h11", "proxy:>h12", "sw1:1>h13", "sw1:1>h14", "sw1:5>h15", "sw1:7>proxy" }, CamLinks(nodes));
            Assert.True(nodes.Single(it => it.Name() == null).HasFeature(ProxyNode.Instance.FeatureID));
        }

        [Fact]
        public void MovingLinksToDirectlyConnectedNode_MovesHostsSeenOnAnUplinkToTheNeighbour()
        {
            var lab = new Lab();
            lab.Uplinks.Add((1, 1, 2, 1));
            // Hosts seen on uplink port sw1:1 are relinked from sw2 with no port. Hosts on the
            // other ports stay.
            lab.Cam.AddRange(new[] { (1, 1, 11), (1, 1, 12), (1, 7, 13), (1, 7, 14), (1, 5, 15) });

            var nodes = lab.Run(it => Layer2CamBasedLinksFilter.CreateMovingLinksToDirectlyConnectedNode());

            Assert.Equal(new[] { "sw1:5>h15", "sw1:7>h13", "sw1:7>h14", "sw2:>h11", "sw2:>h12" }, CamLinks(nodes));
        }

        [Fact]
        public void RemoveOverlappingLinks_KeepsOneLinkBetweenTwoNodes()
        {
            var lab = new Lab();
            // Two links from sw1 to h11 collapse to one; the link from sw2 is a different node
            // pair and stays.
            lab.Cam.AddRange(new[] { (1, 5, 11), (1, 6, 11), (2, 5, 11) });

            Assert.Equal(new[] { "sw1:5>h11", "sw2:5>h11" }, CamLinks(lab.Run(it => Layer2CamBasedLinksFilter.CreateByRemoveOverlappingLinks())));
        }

        [Fact]
        public void RemoveLinksToBridge_RemovesLinksToNodesWithCamTable()
        {
            var lab = new Lab();
            // sw2 has its own CAM table, so sw1's link to it is dropped.
            lab.Cam.AddRange(new[] { (1, 1, 2), (1, 5, 11), (2, 5, 12) });

            Assert.Equal(new[] { "sw1:5>h11", "sw2:5>h12" }, CamLinks(lab.Run(it => Layer2CamBasedLinksFilter.CreateByRemoveLinksToBridge())));
        }

        [Fact]
        public void RemoveLinksToDuplicateMacAddress_RemovesASharedMacOnlyWhereTheTargetHasAnotherLink()
        {
            var lab = new Lab();
            // h11 and h12 share MAC 99. h11 is also seen on sw1:6, so only its link through 99 is
            // removed.
            lab.ExtraMacs.AddRange(new[] { (11, 99), (12, 99) });
            lab.Cam.AddRange(new[] { (1, 5, 99), (1, 6, 11) });

            var nodes = lab.Run(it => Layer2CamBasedLinksFilter.CreateByRemoveLinksToDuplicateMacAddress());

            Assert.Equal(new[] { "sw1:5>h12", "sw1:6>h11" }, CamLinks(nodes));
        }

        [Fact]
        public void RemoveTransitiveLinksFromPureTargets_RemovesHostLinksSeenThroughAnotherSwitchButKeepsTheLast()
        {
            var lab = new Lab();
            // sw1 and sw2 see each other on ports 1 and 3, and those switch links stay. h11 is
            // seen on sw1:1 and sw2:5; h12 on sw1:1 and sw2:3.
            lab.Cam.AddRange(new[] { (1, 1, 2), (1, 1, 11), (2, 5, 11), (2, 3, 1), (1, 1, 12), (2, 3, 12) });

            var nodes = lab.Run(it => Layer2CamBasedLinksFilter.RemoveTransitiveLinksFromPureTargets());

            Assert.Equal(new[] { "sw1:1>sw2", "sw2:3>h12", "sw2:3>sw1", "sw2:5>h11" }, CamLinks(nodes));

            var proxied = new Lab();
            proxied.Cam.AddRange(new[] { (1, 7, 11), (1, 7, 12) });
            // The proxy's host links have no other path, so they survive the second filter.
            nodes = proxied.Run(factory => Layer2CamBasedLinksFilter.CreateMovingLinksToVirtualNode(factory), it => Layer2CamBasedLinksFilter.RemoveTransitiveLinksFromPureTargets());
            Assert.Equal(new[] { "proxy:>h11", "proxy:>h12", "sw1:7>proxy" }, CamLinks(nodes));
        }

        [Fact]
        public void RemoveByTransitiveConnection_RemovesHostAndSwitchLinksCoveredByOtherPaths()
        {
            var lab = new Lab();
            lab.Uplinks.AddRange(new[] { (1, 1, 2, 1), (2, 2, 3, 1) });
            // Every host and switch that sw1 sees on the uplink is reachable through the uplinks,
            // so none of sw1's CAM links stay.
            lab.Cam.AddRange(new[] { (1, 1, 2), (1, 1, 3), (1, 1, 11), (2, 5, 11), (3, 5, 12) });

            var nodes = lab.Run(it => Layer2CamBasedLinksFilter.CreateFilterRemoveByTransitiveConnection());

            Assert.Equal(new[] { "sw2:5>h11", "sw3:5>h12" }, CamLinks(nodes));
        }

        [Fact]
        public void RemoveNodesToVirtualMachine_RemovesLinksToMachinesLinkedFromTheirHost()
        {
            var lab = new Lab();
            lab.Cam.AddRange(new[] { (1, 5, 11), (1, 5, 12) });
            // The first phase links host h11 to machine h12, so the CAM link to h12 is removed.
            lab.FirstPhaseLinks.Add(new VirtualMachineLinks("h11", "h12"));

            var nodes = lab.Run(it => Layer2CamBasedLinksFilter.CreateByRemoveNodesToVirtualMachine());

            Assert.Equal(new[] { "sw1:5>h11" }, CamLinks(nodes));
            Assert.Equal(new[] { nodes.Named("h12").Id }, nodes.Named("h11").LinkedTo<VirtualHostToMachineLinkTo>());
        }

        // links a virtual host to its machine, as a caller's provider would
        private sealed class VirtualMachineLinks : ILinkProvider
        {
            private readonly string host;
            private readonly string machine;
            private readonly Dictionary<string, NID> nodesByName = new Dictionary<string, NID>();

            public VirtualMachineLinks(string host, string machine)
            {
                this.host = host;
                this.machine = machine;
            }

            public bool CanGenerateNodes => false;

            /// <summary>
            /// Records ids by name for the lookup below; an unnamed node is stored under "". The
            /// machine must be recorded before the host asks for links, or the lookup throws.
            /// </summary>
            public void Actualize(INode nodeInfo) => nodesByName[nodeInfo.Name() ?? ""] = nodeInfo.Id;

            public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
            {
                return nodeInfo.Name() == host ? new[] { new VirtualHostToMachineLinkTo(nodeInfo.Id, nodesByName[machine]) } : new ILinkTo[0];
            }

            public Maybe<INode> GetNewNode(INode nodeInfo) => Maybe.None<INode>();

            public void RejectDuplicate(INode existingNode, INode duplicate)
            {
            }
        }
    }
}
