/*
 * Seeds a topology build with starting nodes. Each provider holds a set of input IP addresses or
 * NodeIDs and hands out one new node per GetNewNode call for an entry not yet seen. An entry
 * leaves the set only when Actualize or RejectDuplicate reports a node carrying it. Callers must
 * therefore actualize each generated node before asking again, or the same entry is offered
 * repeatedly. Neither provider returns links.
 */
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
    public static class InitLinkProvider
    {
        /// <summary>
        /// Copies the addresses into a new HashSet, so duplicate input addresses collapse to one
        /// and later removals never touch the caller's sequence.
        /// </summary>
        public static ILinkProvider CreateByIpAddress(string name, bool generateUniqueNodeId, INodeFactory nodeFactory, IEnumerable<IpAddress> ipAddresses)
        {
            return new InitLinkProviderByIpAddress(name, generateUniqueNodeId, nodeFactory, new HashSet<IpAddress>(ipAddresses));
        }

        public static ILinkProvider CreateByNodeID(string name, INodeFactory nodeFactory, IEnumerable<NodeID> nodeIds)
        {
            return new InitLinkProviderByNodeId(name, nodeFactory, new HashSet<NodeID>(nodeIds));
        }

        private sealed class InitLinkProviderByIpAddress : ILinkProvider, ITopologyPhaseAction
        {
            private readonly string name;
            private readonly bool generateUniqueNodeId;
            private readonly INodeFactory nodeFactory;
            /// <summary>
            /// Pending addresses, i.e. those that no actualized node has carried yet; this set
            /// shrinks as nodes are reported and is what GetNewNode draws from.
            /// </summary>
            private readonly HashSet<IpAddress> inputAddresses;
            private readonly AppendOnlyHashSet<IpAddress> nodesByIp = new AppendOnlyHashSet<IpAddress>();
            public bool CanGenerateNodes
            {
                get { return true; }
            }
            /// <summary>
            /// Source of the integer used for generated NodeIDs when generateUniqueNodeId is set;
            /// it is created with 1.
            /// </summary>
            private readonly Counter uniqueCounter = Counter.Create(1);
            public InitLinkProviderByIpAddress(string name, bool generateUniqueNodeId, INodeFactory nodeFactory, HashSet<IpAddress> inputAddresses)
            {
                this.name = name;
                this.generateUniqueNodeId = generateUniqueNodeId;
                this.nodeFactory = nodeFactory;
                this.inputAddresses = inputAddresses;
            }

            /// <summary>
            /// Removes every address the node carries from the pending set so GetNewNode stops
            /// offering it; Remove simply returns false for addresses that were never in the input.
            /// </summary>
            public void Actualize(INode nodeInfo)
            {
                var ipAddresses = nodeInfo.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
                this.nodesByIp.AddRange(ipAddresses);
                ipAddresses.ForEachItem(it => this.inputAddresses.Remove(it));
            }

            public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
            {
                return Enumerable.Empty<ILinkTo>();
            }

            /// <summary>
            /// Ignores nodeInfo and offers the first pending address in HashSet order, which is
            /// unspecified, inside a fresh node. Once every input address has been actualized the
            /// set is empty and the result is None. Example: with input {a, b}, after a node
            /// holding a is actualized, the next call yields a node holding b.
            /// </summary>
            public Maybe<INode> GetNewNode(INode nodeInfo)
            {
                var ipAddress = this.inputAddresses.FirstOrDefault();
                if (ipAddress == null)
                    return Maybe.None<INode>();

                var newNode = nodeFactory.Create();
                newNode.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value.Add(ipAddress);  
                // With the flag set, the node also gets a NodeID built from the counter's value.
                if (this.generateUniqueNodeId)
                {
                    var intId = this.uniqueCounter.Get();
                    newNode.SetFeature(NodeID.TryCreate(intId));
                }
                return Maybe.Some(newNode);
            }

            /// <summary>
            /// Both nodes count as seen, so the addresses of neither the kept node nor the
            /// discarded one are offered again.
            /// </summary>
            public void RejectDuplicate(INode existingNode, INode duplicate)
            {
                this.Actualize(existingNode);
                this.Actualize(duplicate);
            }

            public override string ToString()
            {
                return name;
            }
        }

        private sealed class InitLinkProviderByNodeId : ILinkProvider, ITopologyPhaseAction
        {
            private readonly string name;
            private readonly INodeFactory nodeFactory;
            private readonly HashSet<NodeID> inputNodes;
            private readonly AppendOnlyHashSet<NodeID> nodesByNodeId = new AppendOnlyHashSet<NodeID>();
            public bool CanGenerateNodes
            {
                get { return true; }
            }
            public InitLinkProviderByNodeId(string name, INodeFactory nodeFactory, HashSet<NodeID> inputNodes)
            {
                this.name = name;
                this.nodeFactory = nodeFactory;
                this.inputNodes = inputNodes;
            }

            /// <summary>
            /// Only a node with a NodeID value changes state; a node without one is ignored.
            /// </summary>
            public void Actualize(INode nodeInfo)
            {
                var nodeID = nodeInfo.GetFeature<NodeID>(NodeFeatures.NodeID);
                if (nodeID.HasValue)
                {
                    this.nodesByNodeId.Add(nodeID.Value);
                    this.inputNodes.Remove(nodeID.Value);
                }
            }

            public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
            {
                return Enumerable.Empty<ILinkTo>();
            }

            /// <summary>
            /// Works like the address variant: it offers the first pending NodeID in set order and
            /// returns None once all have been actualized. No counter is involved because the input
            /// NodeID itself becomes the node's identity.
            /// </summary>
            public Maybe<INode> GetNewNode(INode nodeInfo)
            {
                var nodeID = this.inputNodes.FirstOrDefault();
                if (nodeID == null)
                    return Maybe.None<INode>();

                var newNode = nodeFactory.Create();
                newNode.SetFeature(nodeID);
                return Maybe.Some(newNode);
            }

            public void RejectDuplicate(INode existingNode, INode duplicate)
            {
                this.Actualize(existingNode);
                this.Actualize(duplicate);
            }

            public override string ToString()
            {
                return name;
            }
        }
    }
}
