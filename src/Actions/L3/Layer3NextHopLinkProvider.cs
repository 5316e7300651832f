/*
 * Derives layer-3 links from route tables by matching route next hops to known node addresses.
 * Actualize records each node's shared IP addresses and its non-loopback interface addresses in
 * nodeByIpAddress. GetLinksToCurrentNodes resolves each non-local route's next hop through that
 * map. This means links can only point at nodes that have already been actualized. GetNewNode can
 * propose an unknown next hop as a new node using the factory stored by Initialize, and
 * RejectDuplicate repoints a discarded node's addresses to the node that is kept.
 */
using System.Collections.Generic;
using System.Linq;
using ValteMex.Logging;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;

namespace ValteMex.Orion.Topology.Framework.Actions.L3
{
    public sealed class Layer3NextHopLinkProvider : ILinkProvider, ITopologyPhaseActionInit, ITopologyPhaseAction
    {
        /// <summary>
        /// When false, GetNewNode returns None before touching the route table or nodeFactory.
        /// </summary>
        readonly bool createNewNodes;
        INodeFactory nodeFactory;

        public bool CanGenerateNodes {
            get { return createNewNodes; }
        }

        /// <summary>
        /// Maps an address to the node that owns it. A later writer replaces an earlier one.
        /// </summary>
        readonly Dictionary<IpAddress, NID> nodeByIpAddress = new Dictionary<IpAddress, NID>();
        static readonly Log log = new Log();

        private Layer3NextHopLinkProvider(bool createNewNodes)
        {
            this.createNewNodes = createNewNodes;
        }

        public static ILinkProvider Create(bool createNewNodes)
        {
            return new Layer3NextHopLinkProvider(createNewNodes);
        }

        public void Actualize(INode nodeInfo)
        {
            // Node knows its IP addresses,
            // add map to find the node from IP address
            var sharedIpList = nodeInfo.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
            var interfaceAddresses = nodeInfo.GetFeature<InterfaceAddressList>(NodeFeatures.InterfaceAddressList);
            // Loopback and empty interface addresses are left out of the map. The shared
            // IpAddressList is added without this filter.
            var interfaceAddressesIPs =
                interfaceAddresses.ToSequence()
                .Where(it => !it.IP.IsLoopback() && !it.IP.IsEmpty())
                .Select(it => it.IP);
            var ipAddressList = sharedIpList.Concat(interfaceAddressesIPs);
            foreach (var ipAddress in ipAddressList)
            {
                // A conflict is only logged, and the next line still reassigns the address to the
                // current node.
                if (nodeByIpAddress.IsConflict(ipAddress, nodeInfo.Id))
                {
                    log.WarnFormat("There is already different node for IP address {0}. Proposed node is {1}. Existing node is {2}.",
                        ipAddress.ToString(), nodeInfo.Id, nodeByIpAddress[ipAddress]);
                }
                nodeByIpAddress[ipAddress] = nodeInfo.Id;
            }
        }

        public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
        {
            // if we don't have route table, we cannot generate links
            var routeTable = nodeInfo.GetFeature<RouteTableEntryList>(NodeFeatures.RouteTable);
            if (routeTable.IsNone) {
                return Enumerable.Empty<ILinkTo>();
            }

            List<ILinkTo> result = new List<ILinkTo>();
            // Local routes are skipped, and only routes through a next hop can yield links.
            foreach(var entry in routeTable.Value.Where(it => !it.IsLocal)) {
                NID nextHopID;
                // Next hops that are unknown, or that resolve back to this same node, produce no
                // link.
                if (nodeByIpAddress.TryGetValue(entry.NextHop, out nextHopID) && nextHopID != nodeInfo.Id)
                {
                    {
                        // Each matching route yields two links: a plain direct link to the
                        // neighbor, and a next-hop link carrying the route's target subnet and
                        // outgoing interface index. For example, three routes via one neighbor
                        // give six links, and duplicates are not merged here.
                        var link = new Layer3DirectLinkTo(nodeInfo.Id, nextHopID);
                        result.Add(link);
                    }
                    {
                        var link = new Layer3NextHopLinkTo(nodeInfo.Id, nextHopID, entry.TargetSubnet, entry.OutgoingIfIndex);
                        result.Add(link);
                    }
                }
            }
            return result;
        }

        public Maybe<INode> GetNewNode(INode nodeInfo)
        {
            if (!createNewNodes) {
                return Maybe.None<INode>();
            }

            // if we don't have route table, we cannot detect additional nodes
            var routeTable = nodeInfo.GetFeature<RouteTableEntryList>(NodeFeatures.RouteTable);
            if (routeTable.IsNone) {
                return Maybe.None<INode>();
            }

            // The method returns at the first non-local route whose next hop is unknown, so it
            // proposes at most one node per call.
            foreach(var entry in routeTable.Value.Where(it => !it.IsLocal)) {
                if (!nodeByIpAddress.ContainsKey(entry.NextHop)) {
                    // if address is unknown, provide new node and declare it present in proposed IP list
                    var node = nodeFactory.Create();
                    var ipAddresses = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
                    // The new node carries only the next-hop address. The map is not updated here,
                    // so another call before that address is actualized proposes it again.
                    ipAddresses.Add(entry.NextHop);
                    return Maybe.Some(node);
                }
            }

            // nothing is asked from inside
            return Maybe.None<INode>();
        }

        public void RejectDuplicate(INode existingNode, INode duplicate)
        {
            var duplicateIPAddressList = duplicate.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
            foreach(var ipAddress in duplicateIPAddressList) {
                // Every address of the duplicate now resolves to the kept node, whatever it was
                // mapped to before.
                nodeByIpAddress[ipAddress] = existingNode.Id;
            }
        }

        public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase, TopologyPhaseContext phaseContext)
        {
            // nodeFactory comes only from here, and GetNewNode depends on it when createNewNodes
            // is true.
            nodeFactory = configuration.NodeFactory;
        }
    }
}
