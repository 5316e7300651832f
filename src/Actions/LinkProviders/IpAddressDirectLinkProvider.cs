/*
 * Links nodes that a supplied table pairs by NodeID and IP address. The factory builds a
 * bidirectional NodeID-to-IP map from the items, and the provider indexes each actualized node by
 * its NodeID and by each of its IP addresses. For a node it searches both directions of the map
 * for indexed nodes that match and returns a Layer2 direct link to each one. When enabled,
 * GetNewNode creates placeholder nodes for mapped IPs or NodeIDs not yet indexed. Actualize, or
 * RejectDuplicate for merged nodes, must run on a node before later lookups can find it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;
using ValteMex.Orion.Topology.Framework.Logging;

namespace ValteMex.Orion.Topology.Framework.Actions.LinkProviders
{
    public static class IpAddressDirectLinkProvider
    {
        /// <summary>
        /// getSysnameFunc supplies the NodeID key and getIpFunc the address for each item; every
        /// pair goes into the map through AddSrcToDestWithNullCheck before the provider is built.
        /// </summary>
        public static ILinkProvider CreateByNodeId<T>(string name, bool generateNewNodes, INodeFactory nodeFactory, IEnumerable<T> items, Func<T, NodeID> getSysnameFunc, Func<T, IpAddress> getIpFunc)
        {
            var srcToDestDict = new BidirectionalMap<NodeID, IpAddress>();
            foreach (var item in items)
            {
                var key = getSysnameFunc(item);
                var value = getIpFunc(item);
                srcToDestDict.AddSrcToDestWithNullCheck(key, value);
            }
            return new IpAddressDirectLinkProviderByNodeId(name, generateNewNodes, nodeFactory, srcToDestDict);
        }

        private sealed class IpAddressDirectLinkProviderByNodeId : ILinkProvider, ITopologyPhaseAction
        {
            private readonly string Name;
            private readonly INodeFactory nodeFactory;
            private readonly BidirectionalMap<NodeID, IpAddress> nodeIdToIp;
            private readonly bool generateNewNodes;
            public bool CanGenerateNodes
            {
                get { return this.generateNewNodes; }
            }

            /// <summary>
            /// Node index: one internal id per NodeID, where a later node overwrites an earlier one
            /// through the indexer; the IP index below keeps every node id that carried each
            /// address.
            /// </summary>
            private readonly Dictionary<NodeID, NID> nodesByNodeId = new Dictionary<NodeID, NID>();
            private readonly MultiDictionary<IpAddress, NID> nodesByIp = new MultiDictionary<IpAddress, NID>();

            public IpAddressDirectLinkProviderByNodeId(string name, bool generateNewNodes, INodeFactory nodeFactory, BidirectionalMap<NodeID, IpAddress> nodeIdToIp)
            {
                this.Name = name;
                this.generateNewNodes = generateNewNodes;
                this.nodeFactory = nodeFactory;
                this.nodeIdToIp = nodeIdToIp;
            }

            public void Actualize(INode nodeInfo)
            {
                this.ActualizeForId(nodeInfo, nodeInfo.Id);
            }

            /// <summary>
            /// nodeId is passed separately so that RejectDuplicate can file a duplicate's NodeID
            /// and addresses under the surviving node's id.
            /// </summary>
            private void ActualizeForId(INode nodeInfo, NID nodeId)
            {
                var nodeIdFeature = nodeInfo.GetFeature<NodeID>(NodeFeatures.NodeID);
                if (nodeIdFeature.HasValue)
                {
                    this.nodesByNodeId[nodeIdFeature.Value] = nodeId;
                }
                var nodeIps = nodeInfo.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
                this.nodesByIp.AddRange(nodeIps, it => it, it => nodeId);
            }
            public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
            {
                var nodeIdFeature = nodeInfo.GetFeature<NodeID>(NodeFeatures.NodeID);
                var nodeIps = nodeInfo.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;

                var sameNodesLookedUpById = new HashSet<NID>();
                var nodeIdIps = this.nodeIdToIp.GetValuesForSource(nodeIdFeature);
                    sameNodesLookedUpById.UnionWith(this.nodesByIp.GetDistinctValuesForSourceKeys(nodeIdIps));

                var possibleNodeIds = this.nodeIdToIp.GetValuesForDestinationKeys(nodeIps);
                sameNodesLookedUpById.UnionWith(this.nodesByNodeId.GetDistinctValuesForKeys(possibleNodeIds));

                // The HashSet already merges hits found both ways, and excluding the node's own id
                // keeps a node whose NodeID and IP are paired in the map from linking to itself.
                var newLinks = sameNodesLookedUpById
                    .Where(it => it != nodeInfo.Id)
                    .Select(it => new Layer2DirectLinkTo(nodeInfo.Id, it));
                return newLinks;
            }

            /// <summary>
            /// First picks a mapped IP of this node's NodeID that no indexed node carries and
            /// builds a node holding only that address. Failing that, it picks a mapped NodeID for
            /// one of the node's IPs that is not yet indexed and builds a node with only that
            /// NodeID. Returns None when both are indexed or generation is off.
            /// </summary>
            public Maybe<INode> GetNewNode(INode nodeInfo)
            {
                if (!this.generateNewNodes)
                    return Maybe.None<INode>();

                var nodeIdFeature = nodeInfo.GetFeature<NodeID>(NodeFeatures.NodeID);
                var nodeIps = nodeInfo.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;

                
                var nodeIdIps = this.nodeIdToIp.GetValuesForSource(nodeIdFeature);
                var notInDictIp = nodeIdIps.FirstOrDefault(it => this.nodesByIp.DoesNotContainKey(it));
                if (notInDictIp != null)
                {
                    var newNode = this.nodeFactory.Create();
                    var ipLink = newNode.GetFeature<IpAddressList>(NodeFeatures.IpAddressList);
                    ipLink.Value.Add(notInDictIp);
                    return Maybe.Some(newNode);
                }
                var possibleNodeIds = this.nodeIdToIp.GetValuesForDestinationKeys(nodeIps);
                var notInDictNodeId = possibleNodeIds.FirstOrDefault(it => !this.nodesByNodeId.ContainsKey(it));
                if (notInDictNodeId != null)
                {
                    var newNode = this.nodeFactory.Create();
                    newNode.SetFeature(notInDictNodeId);
                    return Maybe.Some(newNode);
                }
                return Maybe.None<INode>();
            }

            /// <summary>
            /// The duplicate's NodeID and IPs are indexed under the existing node's id, so later
            /// lookups through them link to the kept node instead of the discarded one.
            /// </summary>
            public void RejectDuplicate(INode existingNode, INode duplicate)
            {
                this.ActualizeForId(existingNode, existingNode.Id);
                this.ActualizeForId(duplicate, existingNode.Id);
            }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
