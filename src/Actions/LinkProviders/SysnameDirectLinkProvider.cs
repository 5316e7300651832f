/*
 * Builds link providers that join nodes whose Sysname is paired with another node's NodeID or IP
 * address in a map fixed at creation. Each factory method walks its items once, projects each item
 * to a sysname and a key, and passes the finished BidirectionalMap to a private provider. The
 * provider records each actualized node in two multi-dictionaries, one by sysname and one by key.
 * GetLinksToCurrentNodes checks the map in both directions against those indices, so a node links
 * only to matching nodes that were actualized before it. When enabled, GetNewNode proposes a node
 * for the first mapped partner that has not been recorded yet, and RejectDuplicate records a
 * duplicate's features under the existing node's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;

namespace ValteMex.Orion.Topology.Framework.Actions.LinkProviders
{
    public static class SysnameDirectLinkProvider
    {
        /// <summary>
        /// The items are enumerated once, here. Changing them afterwards does not change the map.
        /// For example, an item giving sysname S and NodeID 7 lets a node named S link to a node
        /// carrying NodeID 7, and lets that node link back.
        /// </summary>
        public static ILinkProvider CreateByNodeId<T>(string name, bool generateNewNodes, INodeFactory nodeFactory,
            IEnumerable<T> items,
            Func<T, Sysname> getSysnameFunc, Func<T, NodeID> getNodeIdFunc)
        {
            var map = new BidirectionalMap<Sysname, NodeID>();

            foreach (var item in items)
            {
                var sysname = getSysnameFunc(item);
                var nodeId = getNodeIdFunc(item);
                map.AddSrcToDestWithNullCheck(sysname, nodeId);
            }

            return new SysnameDirectLinkProviderByNodeId(name, generateNewNodes, nodeFactory, map);
        }

        public static ILinkProvider CreateByIpAddress<T>(string name, bool generateNewNodes, INodeFactory nodeFactory,
            IEnumerable<T> items,
            Func<T, Sysname> getSysnameFunc, Func<T, IpAddress> getIpFunc)
        {
            var map = new BidirectionalMap<Sysname, IpAddress>();

            foreach (var item in items)
            {
                var sysname = getSysnameFunc(item);
                var ip = getIpFunc(item);
                map.AddSrcToDestWithNullCheck(sysname, ip);
            }

            return new SysnameDirectLinkProviderByIpAddress(name, generateNewNodes, nodeFactory, map);
        }

        /// <summary>
        /// Matches nodes through the sysname-to-NodeID map. Indices grow only through Actualize and
        /// RejectDuplicate, so lookups see only nodes recorded so far.
        /// </summary>
        private class SysnameDirectLinkProviderByNodeId : ILinkProvider
        {
            private readonly string name;
            private readonly bool generateNewNodes;
            /// <summary>
            /// Index from each recorded node's sysname to its NID, used to resolve sysnames reached
            /// through the map in reverse.
            /// </summary>
            private readonly MultiDictionary<Sysname, NID> nodesBySysname = new MultiDictionary<Sysname, NID>();
            /// <summary>
            /// Index from each recorded node's NodeID feature to its NID, used to resolve NodeIDs
            /// reached through the map forward.
            /// </summary>
            private readonly MultiDictionary<NodeID, NID> nodesByNodeId = new MultiDictionary<NodeID, NID>();
            private readonly BidirectionalMap<Sysname, NodeID> sysnameToNodeId;
            private readonly INodeFactory nodeFactory;

            public bool CanGenerateNodes => generateNewNodes;

            public SysnameDirectLinkProviderByNodeId(string name, bool generateNewNodes, INodeFactory nodeFactory, BidirectionalMap<Sysname, NodeID> sysnameToNodeId)
            {
                this.name = name;
                this.generateNewNodes = generateNewNodes;
                this.sysnameToNodeId = sysnameToNodeId;
                this.nodeFactory = nodeFactory;
            }

            public void Actualize(INode nodeInfo)
            {
                ActualizeForId(nodeInfo, nodeInfo.Id);
            }

            private void ActualizeForId(INode nodeInfo, NID nodeId)
            {
                var sysname = nodeInfo.GetFeature<Sysname>();
                var nodeIdFeature = nodeInfo.GetFeature<NodeID>();
                // Both features are indexed under the same NID, so either direction of the map can
                // find this node later.
                nodesBySysname.Add(sysname, nodeId);
                nodesByNodeId.Add(nodeIdFeature, nodeId);
            }

            /// <summary>
            /// Lookups run both ways. This node's sysname is mapped to NodeIDs, which give recorded
            /// nodes. This node's NodeID is mapped back to sysnames, which give recorded nodes.
            /// </summary>
            public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
            {
                var sysname = nodeInfo.GetFeature<Sysname>();
                var nodeIdFeature = nodeInfo.GetFeature<NodeID>();

                // The set removes a node found through both directions, so at most one link is
                // made to each partner.
                var operNumbers = new HashSet<NID>();

                var operNodeIds = sysnameToNodeId.GetValuesForSource(sysname);
                operNumbers.UnionWith(
                    nodesByNodeId.GetDistinctValuesForSourceKeys(operNodeIds));

                var operSysnames = sysnameToNodeId.GetValuesForDestination(nodeIdFeature);
                operNumbers.UnionWith(
                    nodesBySysname.GetDistinctValuesForSourceKeys(operSysnames));

                // The node's own id is dropped, so a node whose sysname maps to its own NodeID
                // gets no self-link. The query is deferred and runs each time the result is
                // enumerated.
                var result = operNumbers.Where(it => it != nodeInfo.Id).Select(it => new Layer2DirectLinkTo(nodeInfo.Id, it));

                return result;
            }

            /// <summary>
            /// Gives at most one node per call, and NodeID partners come before sysname partners.
            /// For example, if sysname S maps to NodeIDs 7 and 9 and only 7 is indexed, the new
            /// node gets NodeID 9 and sysnames are not checked.
            /// </summary>
            public Maybe<INode> GetNewNode(INode nodeInfo)
            {
                if (!generateNewNodes)
                    return Maybe.None<INode>();

                var sysname = nodeInfo.GetFeature<Sysname>();
                var nodeIdFeature = nodeInfo.GetFeature<NodeID>();

                var operNodeIds = sysnameToNodeId.GetValuesForSource(sysname);
                // Null here means either that no NodeID is mapped or that every mapped NodeID
                // already belongs to a recorded node.
                var newNodeId = operNodeIds.FirstOrDefault(it => this.nodesByNodeId.DoesNotContainKey(it));
                if (newNodeId != null)
                {
                    var newNode = nodeFactory.Create();
                    newNode.SetFeature(newNodeId);
                    return Maybe.Some(newNode);
                }

                var operSysnames =
                    sysnameToNodeId.GetValuesForDestination(nodeIdFeature);
                var newSysname = operSysnames.FirstOrDefault(it => this.nodesBySysname.DoesNotContainKey(it));

                if (newSysname != null)
                {
                    var newNode = nodeFactory.Create();
                    newNode.SetFeature(newSysname);
                    return Maybe.Some(newNode);
                }

                return Maybe.None<INode>();
            }


            /// <summary>
            /// Both nodes' features are stored under the existing node's id. Later links that match
            /// the duplicate's sysname or NodeID then point at the surviving node instead of the
            /// rejected one.
            /// </summary>
            public void RejectDuplicate(INode existingNode, INode duplicate)
            {
                ActualizeForId(existingNode, existingNode.Id);
                ActualizeForId(duplicate, existingNode.Id);
            }

            public override string ToString()
            {
                return name;
            }
        }

        /// <summary>
        /// Same scheme as the NodeID variant, except that a node carries a list of IP addresses.
        /// Each IP is indexed on its own, and the reverse lookup uses all of the node's IPs.
        /// </summary>
        private sealed class SysnameDirectLinkProviderByIpAddress : ILinkProvider
        {
            private readonly string Name;
            private readonly INodeFactory nodeFactory;
            private readonly MultiDictionary<Sysname, NID> nodesBySysname = new MultiDictionary<Sysname, NID>();
            private readonly MultiDictionary<IpAddress, NID> nodesByIp = new MultiDictionary<IpAddress, NID>();
            private readonly BidirectionalMap<Sysname, IpAddress> sysnameToIp;
            private readonly bool generateNewNodes;

            public bool CanGenerateNodes => generateNewNodes;

            public SysnameDirectLinkProviderByIpAddress(string name, bool generateNewNodes, INodeFactory nodeFactory,
                BidirectionalMap<Sysname, IpAddress> sysnameToIp)
            {
                Name = name;
                this.generateNewNodes = generateNewNodes;
                this.nodeFactory = nodeFactory;
                this.sysnameToIp = sysnameToIp;
            }

            public void Actualize(INode nodeInfo)
            {
                ActualizeForId(nodeInfo, nodeInfo.Id);
            }

            private void ActualizeForId(INode nodeInfo, NID nodeId)
            {
                var sysname = nodeInfo.GetFeature<Sysname>();
                nodesBySysname.Add(sysname, nodeId);
                var ips = nodeInfo.GetFeature<IpAddressList>().Value;
                // Each IP in the list becomes a key whose value is this node's id. The identity
                // selector keeps the IP itself as the key.
                nodesByIp.AddRange(ips, it => it, it => nodeId);
            }

            public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
            {
                var sysname = nodeInfo.GetFeature<Sysname>();
                var ips = nodeInfo.GetFeature<IpAddressList>().Value;

                var operNumbers = new HashSet<NID>();

                var operIps = sysnameToIp.GetValuesForSource(sysname);
                operNumbers.UnionWith(
                    nodesByIp.GetDistinctValuesForSourceKeys(operIps));

                // Sysnames are collected for every IP the node holds, so one matching address is
                // enough to produce a link.
                var operSysnames = sysnameToIp.GetValuesForDestinationKeys(ips);
                operNumbers.UnionWith(
                    nodesBySysname.GetDistinctValuesForSourceKeys(operSysnames));

                var result = operNumbers.Where(it => it != nodeInfo.Id).Select(it => new Layer2DirectLinkTo(nodeInfo.Id, it));

                return result;
            }

            public Maybe<INode> GetNewNode(INode nodeInfo)
            {
                if (!generateNewNodes)
                    return Maybe.None<INode>();

                var sysname = nodeInfo.GetFeature<Sysname>();
                var ips = nodeInfo.GetFeature<IpAddressList>().Value;

                var operIps = sysnameToIp.GetValuesForSource(sysname);
                // IP partners come before sysname partners, as in the NodeID variant. The first
                // mapped IP with no recorded node is chosen.
                var newIp = operIps.FirstOrDefault(it => this.nodesByIp.DoesNotContainKey(it));
                if (newIp != null)
                {
                    var newNode = nodeFactory.Create();
                    // The IP is added to the list held by the new node's IpAddressList feature,
                    // rather than being set as a new feature.
                    var ipsFeature = newNode.GetFeature<IpAddressList>();
                    ipsFeature.Value.Add(newIp);
                    return Maybe.Some(newNode);
                }

                var operSysnames =
                    sysnameToIp.GetValuesForDestinationKeys(ips);
                var newSysname = operSysnames.FirstOrDefault(it => this.nodesBySysname.DoesNotContainKey(it));

                if (newSysname != null)
                {
                    var newNode = nodeFactory.Create();
                    newNode.SetFeature(newSysname);
                    return Maybe.Some(newNode);
                }

                return Maybe.None<INode>();
            }


            /// <summary>
            /// Records the duplicate's sysname and all of its IPs under the existing node's id.
            /// </summary>
            public void RejectDuplicate(INode existingNode, INode duplicate)
            {
                ActualizeForId(existingNode, existingNode.Id);
                ActualizeForId(duplicate, existingNode.Id);
            }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
