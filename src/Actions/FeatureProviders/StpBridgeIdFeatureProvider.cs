/*
 * Builds feature providers that attach STP bridge IDs to topology nodes, matched by MAC address,
 * IP address or node ID. Each factory reads the items once. The MAC and IP variants store their
 * pairs in a two-way map, so a bridge ID can be traced back to its addresses, while the node-ID
 * variant uses a multi-valued dictionary. AddFeatures merges the matching bridge IDs into the
 * node's StpBridgeIDList, creating it if absent and writing it back when it changes. The MAC and
 * IP variants then run the map in reverse and add the addresses tied to the node's bridge IDs. A
 * node known by one address thus picks up the others that share its bridge.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValteMex.Logging;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.FeatureProviders
{
	public static class StpBridgeIdFeatureProvider
	{
		public static IFeatureProvider CreateByMacAddress<T>(IEnumerable<T> items, Func<T, MacAddress> getMacFunc, Func<T, StpBridgeID> getBridgeIdFunc)
		{
			var macToBridge = new BidirectionalMap<MacAddress, StpBridgeID>();
			foreach (var item in items)
			{
				var mac = getMacFunc(item);
				var bridgeId = getBridgeIdFunc(item);
				macToBridge.AddSrcToDestWithNullCheck(mac, bridgeId);
			}

			return new StpBridgeIdByMac(macToBridge);
		}

		public static IFeatureProvider CreateByIpAddress<T>(IEnumerable<T> items, Func<T, IpAddress> getIpFunc, Func<T, StpBridgeID> getBridgeIdFunc)
		{
			var ipToBridge = new BidirectionalMap<IpAddress, StpBridgeID>();

			foreach (var item in items)
			{
				var ip = getIpFunc(item);
				var bridgeId = getBridgeIdFunc(item);
				ipToBridge.AddSrcToDestWithNullCheck(ip, bridgeId);
			}

			return new StpBridgeIdByIpAddress(ipToBridge);
		}

		public static IFeatureProvider CreateByNodeId<T>(IEnumerable<T> items, Func<T, NodeID> getNodeIdFunc, Func<T, StpBridgeID> getBridgeIdFunc)
		{
			var idToBridgeId = new MultiDictionary<NodeID, StpBridgeID>();
			foreach (var item in items)
			{
				var nodeid = getNodeIdFunc(item);
				var bridgeid = getBridgeIdFunc(item);
				// Pairs with a null node ID or a null bridge ID are skipped.
				if(nodeid != null && bridgeid != null)
					idToBridgeId.Add(nodeid, bridgeid);
			}

			return new StpBridgeIdByNodeID(idToBridgeId);
		}

		#region Implementation

		private class StpBridgeIdByMac : IFeatureProvider
		{
			private readonly BidirectionalMap<MacAddress, StpBridgeID> macToBridge;

			public StpBridgeIdByMac(BidirectionalMap<MacAddress, StpBridgeID> macToBridge)
			{
				this.macToBridge = macToBridge;
			}

			public bool AddFeatures(INode node)
			{
				bool hasChanged = false;

				var macs = node.GetFeature<MacAddressList>().Value;
				var allMatchingFeatures = macToBridge.GetDistinctValuesForSourceKeys(macs);
				var bridgeIds = node.GetFeature<StpBridgeIDList>().MakeIfNone();
				hasChanged |= bridgeIds.Value.AddRange(allMatchingFeatures);
				// At this point hasChanged reflects only the bridge-list merge, so the write
				// happens only when that list changed.
				if (hasChanged)
					node.SetFeature(bridgeIds.Value);

				// The reverse lookup uses the node's whole bridge list, including IDs set by other
				// providers. For example, a bridge ID learned by IP can bring in the MACs mapped
				// to it here.
				var extraMacs = macToBridge.GetValuesForDestinationKeys(bridgeIds.Value);
				hasChanged |= macs.AddRange(extraMacs);

				return hasChanged;
			}
		}

		private class StpBridgeIdByIpAddress : IFeatureProvider
		{
			private readonly BidirectionalMap<IpAddress, StpBridgeID> ipToBridge;

			public StpBridgeIdByIpAddress(BidirectionalMap<IpAddress, StpBridgeID> ipToBridge)
			{
				this.ipToBridge = ipToBridge;
			}

			public bool AddFeatures(INode node)
			{
				bool hasChanged = false;

				var ips = node.GetFeature<IpAddressList>().Value;
				var allMatchingFeatures = ipToBridge.GetDistinctValuesForSourceKeys(ips);
				var bridgeIds = node.GetFeature<StpBridgeIDList>().MakeIfNone();
				hasChanged |= bridgeIds.Value.AddRange(allMatchingFeatures);
				if(hasChanged)
					node.SetFeature(bridgeIds.Value);

				var existingMACs = node.GetFeature<MacAddressList>().Value;
				// Every matched bridge ID also yields a MAC through GetMac, which goes into the
				// node's MAC list and can set hasChanged.
				hasChanged |= existingMACs.AddRange(allMatchingFeatures.Select(it => it.GetMac()));


				// The IPs mapped to any of the node's bridge IDs are added back to its IP list,
				// and any growth sets hasChanged.
				var extraIps = ipToBridge.GetValuesForDestinationKeys(bridgeIds.Value);
				hasChanged |= ips.AddRange(extraIps);

				return hasChanged;
			}
		}

		private class StpBridgeIdByNodeID : IFeatureProvider
		{
			private readonly MultiDictionary<NodeID, StpBridgeID> idToBridgeId;

			public StpBridgeIdByNodeID(MultiDictionary<NodeID, StpBridgeID> idToBridgeId)
			{
				this.idToBridgeId = idToBridgeId;
			}

			public bool AddFeatures(INode node)
			{
				var id = node.GetFeature<NodeID>();
				// Without a NodeID there is nothing to look up, and false is returned.
				if(id.HasValue)
				{
					var allMatchingFeatures = idToBridgeId.GetValuesForKey(id.Value);
					var existbridgeIds = node.GetFeature<StpBridgeIDList>().MakeIfNone();
					if(existbridgeIds.Value.AddRange(allMatchingFeatures))
					{
						node.SetFeature(existbridgeIds.Value);
						return true;
					}
					
					return false;
				}

				return false;
			}
		}

		static readonly Log log = new Log();

		#endregion
	}
}
