/*
 * Builds link providers from a list of STP pairs that map a bridge ID either to a MAC address or
 * to another bridge ID. Each provider indexes actualized nodes by their bridge IDs (and MAC
 * addresses in the MAC variant). It then searches its bidirectional map both ways to find
 * already-known neighbours, or to propose a new node for an identifier that no indexed node
 * carries. A node becomes visible to later lookups only after Actualize or RejectDuplicate has
 * recorded it, so the order of those calls shapes every result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValteMex.Logging;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Links;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.LinkProviders
{
	/// <summary>
	/// Link provider for STP connections. That is a 'direct' connection between two nodes. 
	/// The difference between this provider and the 'standard' Layer2DirectLinkProvider
	/// is that this one is capable of creating new nodes. Layer2DirectLinkProvider just
	/// finds the existing nodes and creates links between them while this one is able to generate new nodes.
	/// The only problem is that nodes created by this provider will have zero features - it's up to the user
	/// of this API to fill in proper features in the new nodes.
	/// </summary>
	public static class StpDirectLinkProvider
	{
		/// <summary>
		/// Reads the items once, right away, turning each item into one bridge-to-MAC pair in the
		/// map, so later changes to the source sequence do not reach the provider.
		/// </summary>
		public static ILinkProvider CreateByMac<T>(
			string name, bool generateNewNodes, INodeFactory nodeFactory, 
			IEnumerable<T> items, Func<T, StpBridgeID> getBridgeFunc, Func<T, MacAddress> getMacFunc
		)
		{
			var map = new BidirectionalMap<StpBridgeID, MacAddress>();
			foreach (var item in items)
			{
				var bridge = getBridgeFunc(item);
				var mac = getMacFunc(item);
				map.AddSrcToDestWithNullCheck(bridge, mac);
			}
			return new StpDirectLinkProviderByMacAddress(name, generateNewNodes, nodeFactory, map);
		}
		
		/// <summary>
		/// Same as CreateByMac, but each item yields a pair of bridge IDs, read as a link from the
		/// first to the second.
		/// </summary>
		public static ILinkProvider CreateByBridgeId<T>(
			string name, bool generateNewNodes, INodeFactory nodeFactory, 
			IEnumerable<T> items, Func<T, StpBridgeID> getBridge1Func, Func<T, StpBridgeID> getBridge2Func
		)
		{
			var map = new BidirectionalMap<StpBridgeID, StpBridgeID>();
			foreach (var item in items)
			{
				var bridge1 = getBridge1Func(item);
				var bridge2 = getBridge2Func(item);
				map.AddSrcToDestWithNullCheck(bridge1, bridge2);
			}
			return new StpDirectLinkProviderByBridgeId(name, generateNewNodes, nodeFactory, map);
		}
		
		// ===============================================================================

		private sealed class StpDirectLinkProviderByMacAddress : ILinkProvider, ITopologyPhaseAction
		{
			private readonly string name;
			private readonly bool generateNewNodes;
			private readonly INodeFactory nodeFactory;
			
			/// <summary>
			/// Connections between devices are stored as STP Bridge ID -&gt; MAC Address.
			/// </summary>
			private readonly BidirectionalMap<StpBridgeID, MacAddress> idToMac;

			public bool CanGenerateNodes { get { return generateNewNodes; } }

			/// <summary>
			/// Reverse indexes filled by ActualizeForId; one key may point at several nodes, and
			/// only nodes recorded here can be found as link ends.
			/// </summary>
			private readonly MultiDictionary<StpBridgeID, NID> nodesByBridge = new MultiDictionary<StpBridgeID, NID>();
			private readonly MultiDictionary<MacAddress, NID> nodesByMac = new MultiDictionary<MacAddress, NID>();

			public StpDirectLinkProviderByMacAddress(
				string name, bool generateNewNodes, INodeFactory nodeFactory, 
				BidirectionalMap<StpBridgeID, MacAddress> idToMac
			)
			{
				this.name = name;
				this.generateNewNodes = generateNewNodes;
				this.nodeFactory = nodeFactory;
				this.idToMac = idToMac;
			}
			
			public void Actualize(INode nodeInfo) 
			{
				ActualizeForId(nodeInfo, nodeInfo.Id);
			}

			/// <summary>
			/// Records every bridge ID and MAC address the node carries under nodeId, which is not
			/// always the node's own ID (see RejectDuplicate).
			/// </summary>
			private void ActualizeForId(INode nodeInfo, NID nodeId)
			{
				var bridgeIdList = nodeInfo.GetFeature<StpBridgeIDList>(NodeFeatures.StpBridgeID).ToSequence<StpBridgeIDList, StpBridgeID>();
				nodesByBridge.AddRange(bridgeIdList, it => it, _ => nodeId);

				MacAddressList macAddresses = nodeInfo.GetFeature<MacAddressList>(NodeFeatures.MacAddressList).Value;
				nodesByMac.AddRange(macAddresses, it => it, _ => nodeId);
			}
			
			/// <summary>
			/// Finds neighbours in both directions. Example with the pair B1-&gt;M2: a node
			/// carrying B1 maps to M2 and finds any indexed node with M2, while a node carrying M2
			/// maps back to B1 and finds any indexed node with B1.
			/// </summary>
			public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
			{
				var bridgeIdList = nodeInfo.GetFeature<StpBridgeIDList>(NodeFeatures.StpBridgeID).ToSequence<StpBridgeIDList, StpBridgeID>();
				var macAddresses = nodeInfo.GetFeature<MacAddressList>(NodeFeatures.MacAddressList).Value;
				var nodeIds = new HashSet<NID>();
				
				// scan all neighbors as seen from current node:
				var neighMacAddrs = idToMac.GetValuesForSourceKeys(bridgeIdList);
				// The hash set merges nodes reached by both lookups, so each neighbour gives one
				// link.
				nodeIds.UnionWith(nodesByMac.GetDistinctValuesForSourceKeys(neighMacAddrs));

				// scan all neighbors as seen from any other node:
				var candidates = idToMac.GetValuesForDestinationKeys(macAddresses);
				nodeIds.UnionWith(nodesByBridge.GetDistinctValuesForSourceKeys(candidates));

				// The query is lazy, but nodeIds is already complete here; the filter drops the
				// current node when it matches its own pairs.
				IEnumerable<ILinkTo> links =
					from nodeId in nodeIds
					where nodeId != nodeInfo.Id
					select new Layer2DirectLinkTo(nodeInfo.Id, nodeId);

				return links;
			}

			/// <summary>
			/// Returns at most one node per call. A proposed identifier stays unindexed until the
			/// new node is actualized, so a repeat call before that proposes the same identifier
			/// again.
			/// </summary>
			public Maybe<INode> GetNewNode(INode nodeInfo) 
			{
				if (generateNewNodes == false) {
					return Maybe.None<INode>();
				}
				
				// first try using STP_BRIDGE_ID candidates:
				var bridgeIdList = nodeInfo.GetFeature<StpBridgeIDList>(NodeFeatures.StpBridgeID).ToSequence<StpBridgeIDList, StpBridgeID>();
				var macCandidates = idToMac.GetValuesForSourceKeys(bridgeIdList);
				// A candidate qualifies only if no actualized node has that MAC yet;
				// FirstOrDefault gives null when none does.
				var macCandidate = macCandidates.FirstOrDefault(it => nodesByMac.DoesNotContainKey(it));
				
				if (macCandidate != null) {
					var newNode = nodeFactory.Create();
					// The MAC is added to the MacAddressList feature that the factory-made node
					// already has, not to a new list.
					var list = newNode.GetFeature<MacAddressList>(NodeFeatures.MacAddressList).Value;
					list.Add(macCandidate);	
					return Maybe.Some(newNode);
				}
				
				// then try using MAC_ADDRESS candidates:
				var macAddresses = nodeInfo.GetFeature<MacAddressList>(NodeFeatures.MacAddressList).Value;
				var bridgeCandidates = idToMac.GetValuesForDestinationKeys(macAddresses);
				// This side runs only if no MAC candidate exists; the bridge is unknown if no
				// indexed node carries it.
				var bridgeCandidate = bridgeCandidates.FirstOrDefault(it => nodesByBridge.DoesNotContainKey(it));
				
				if (bridgeCandidate != null) {
					var newNode = nodeFactory.Create();
					// The bridge ID goes into a new one-item list set on the node, replacing any
					// StpBridgeID feature the factory gave it.
					var list = new StpBridgeIDList();
					list.Add(bridgeCandidate);
					newNode.SetFeature(list);
					return Maybe.Some(newNode);
				}
				
				// candidate not found
				return Maybe.None<INode>();
			}

			/// <summary>
			/// Indexes both nodes under the existing node's ID, so identifiers seen only on the
			/// duplicate now resolve to the surviving node in later link and new-node lookups.
			/// </summary>
			public void RejectDuplicate(INode existingNode, INode duplicate) 
			{
				ActualizeForId(existingNode, existingNode.Id);
				ActualizeForId(duplicate, existingNode.Id);
			}

			/// <summary>
			/// Returns the name given at creation.
			/// </summary>
			public override string ToString() {
				return name;
			}
		}
		
		// ===============================================================================
		
		private sealed class StpDirectLinkProviderByBridgeId : ILinkProvider, ITopologyPhaseAction
		{
			private readonly string name;
			private bool generateNewNodes;
			private readonly INodeFactory nodeFactory;

			/// <summary>
			/// Connections between devices are stored as STP Bridge ID -&gt; STP Bridge ID.
			/// </summary>
			private readonly BidirectionalMap<StpBridgeID, StpBridgeID> idToId;

			/// <summary>
			/// Fixed for the life of the provider; GetNewNode reads it before doing any lookup.
			/// </summary>
			public bool CanGenerateNodes { get { return generateNewNodes; } }

			/// <summary>
			/// Single index, because both ends of every pair are bridge IDs.
			/// </summary>
			private readonly MultiDictionary<StpBridgeID, NID> nodesByBridge = new MultiDictionary<StpBridgeID, NID>();

			public StpDirectLinkProviderByBridgeId(
				string name, bool generateNewNodes, INodeFactory nodeFactory, 
				BidirectionalMap<StpBridgeID, StpBridgeID> idToId
			)
			{
				this.name = name;
				this.generateNewNodes = generateNewNodes;
				this.nodeFactory = nodeFactory;
				this.idToId = idToId;
			}
			
			public void Actualize(INode nodeInfo) 
			{
				ActualizeForId(nodeInfo, nodeInfo.Id);
			}

			/// <summary>
			/// Records every bridge ID the node carries under nodeId.
			/// </summary>
			private void ActualizeForId(INode nodeInfo, NID nodeId)
			{
				var bridgeIdList = nodeInfo.GetFeature<StpBridgeIDList>(NodeFeatures.StpBridgeID).ToSequence<StpBridgeIDList, StpBridgeID>();
				nodesByBridge.AddRange(bridgeIdList, it => it, _ => nodeId);
			}
			
			/// <summary>
			/// The node's own bridge IDs are used on both sides of the map. Example with B1-&gt;B2:
			/// a node with B1 finds nodes indexed under B2, and a node with B2 finds nodes indexed
			/// under B1.
			/// </summary>
			public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
			{
				var bridgeIdList = nodeInfo.GetFeature<StpBridgeIDList>(NodeFeatures.StpBridgeID).ToSequence<StpBridgeIDList, StpBridgeID>();
				var nodeIds = new HashSet<NID>();
				
				// scan all neighbors as seen from current node:
				var neighBridgeIds = idToId.GetValuesForSourceKeys(bridgeIdList);
				nodeIds.UnionWith(nodesByBridge.GetDistinctValuesForSourceKeys(neighBridgeIds));

				// scan all neighbors as seen from any other node:
				var candidates = idToId.GetValuesForDestinationKeys(bridgeIdList);
				nodeIds.UnionWith(nodesByBridge.GetDistinctValuesForSourceKeys(candidates));

				IEnumerable<ILinkTo> links =
					from nodeId in nodeIds
					where nodeId != nodeInfo.Id
					select new Layer2DirectLinkTo(nodeInfo.Id, nodeId);

				return links;
			}

			/// <summary>
			/// Tries the forward direction first, then the reverse, and returns at most one node
			/// that carries the first bridge ID in that order with no indexed node.
			/// </summary>
			public Maybe<INode> GetNewNode(INode nodeInfo) 
			{
				if (generateNewNodes == false) {
					return Maybe.None<INode>();
				}
				
				// first try using STP_BRIDGE_ID candidates:
				var bridgeIdList = nodeInfo.GetFeature<StpBridgeIDList>(NodeFeatures.StpBridgeID).ToSequence<StpBridgeIDList, StpBridgeID>();
				var candidates1 = idToId.GetValuesForSourceKeys(bridgeIdList);
				var candidate1 = candidates1.FirstOrDefault(it => nodesByBridge.DoesNotContainKey(it));
				
				if (candidate1 != null) {
					var newNode = nodeFactory.Create();
					var list = new StpBridgeIDList();
					list.Add(candidate1);
					newNode.SetFeature(list);
					return Maybe.Some(newNode);
				}
				
				// then try using candidates seen from the opposite direction:
				var candidates2 = idToId.GetValuesForDestinationKeys(bridgeIdList);
				var candidate2 = candidates2.FirstOrDefault(it => nodesByBridge.DoesNotContainKey(it));
				
				if (candidate2 != null) {
					var newNode = nodeFactory.Create();
					var list = new StpBridgeIDList();
					list.Add(candidate2);
					newNode.SetFeature(list);
					return Maybe.Some(newNode);
				}
				
				// candidate not found
				return Maybe.None<INode>();
			}

			/// <summary>
			/// Identifiers of the duplicate are stored under the existing node's ID, so lookups for
			/// them return the kept node.
			/// </summary>
			public void RejectDuplicate(INode existingNode, INode duplicate) 
			{
				ActualizeForId(existingNode, existingNode.Id);
				ActualizeForId(duplicate, existingNode.Id);
			}

			public override string ToString() {
				return name;
			}
		}
	}
}
