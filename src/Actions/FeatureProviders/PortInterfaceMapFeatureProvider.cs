/*
 * Builds feature providers that attach port-to-interface-index pairs to topology nodes. A factory
 * reads the items once, turns each into a port/ifIndex pair, and groups the pairs under an IP
 * address or a node ID. Each AddFeatures call looks up the node's IPs or NodeID and merges the
 * matching pairs into its PortInterfaceMap, creating the map if absent. The map is stored back
 * only when the merge reports a change, and that flag is returned.
 */
using System;
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.FeatureProviders
{
	public static class PortInterfaceMapFeatureProvider
	{
		/// <summary>
		/// The selectors run once per item, and pairs from items that share an IP collect under one
		/// key.
		/// </summary>
		public static IFeatureProvider CreateByIpAddress<T>(IEnumerable<T> items, Func<T, IpAddress> getIpFunc, Func<T, PortID> getPortFunc, Func<T, IfIndex> getIfIndexFunc)
		{
			var ipToFeature = new MultiDictionary<IpAddress, FeatureItem>();
			foreach (var item in items)
			{
				var ip = getIpFunc(item);
				var port = getPortFunc(item);
				var ifIndex = getIfIndexFunc(item);
				var feature = FeatureItem.Create(port, ifIndex);
				ipToFeature.AddWithNullCheck(ip, feature);
			}

			return new PortInterfaceMapByIpAddress(ipToFeature);
		}

		public static IFeatureProvider CreateByNodeId<T>(IEnumerable<T> items, Func<T, NodeID> getNodeIdFunc, Func<T, PortID> getPortFunc, Func<T, IfIndex> getIfIndexFunc)
		{
			var idToFeature = new MultiDictionary<NodeID, FeatureItem>();
			foreach (var item in items)
			{
				var id = getNodeIdFunc(item);
				var port = getPortFunc(item);
				var ifIndex = getIfIndexFunc(item);
				var feature = FeatureItem.Create(port, ifIndex);
				idToFeature.AddWithNullCheck(id, feature);
			}

			return new PortInterfaceMapByNodeID(idToFeature);
		}

		#region Implementation

		private class PortInterfaceMapByIpAddress : IFeatureProvider
		{
			private readonly MultiDictionary<IpAddress, FeatureItem> ipToFeature;

			public PortInterfaceMapByIpAddress(MultiDictionary<IpAddress, FeatureItem> ipToFeature)
			{
				this.ipToFeature = ipToFeature;
			}

			public bool AddFeatures(INode node)
			{
				var nodeIps = node.GetFeature<IpAddressList>().Value;
				// Pairs from all of the node's IPs are gathered; an empty result means no match,
				// and the node is left untouched.
				var allMatchingFeatures = ipToFeature.GetDistinctValuesForSourceKeys(nodeIps);

				if (allMatchingFeatures.Count == 0)
					return false;

				var existingMap = node.GetFeature<PortInterfaceMap>().MakeIfNone();
				bool hasChanged = existingMap.Value.AddRange(allMatchingFeatures, it => it.Port, it => it.IfIndex);

				// SetFeature runs only when AddRange reports a change, so a map that already holds
				// every pair causes no write.
				if(hasChanged)
					node.SetFeature(existingMap.Value);

				return hasChanged;
			}
		}

		private class PortInterfaceMapByNodeID : IFeatureProvider
		{
			private readonly MultiDictionary<NodeID, FeatureItem> idToFeature;

			public PortInterfaceMapByNodeID(MultiDictionary<NodeID, FeatureItem> idToFeature)
			{
				this.idToFeature = idToFeature;
			}

			public bool AddFeatures(INode node)
			{
				var nodeIdMaybe = node.GetFeature<NodeID>();
				// A node without a NodeID cannot be matched and is left unchanged.
				if(nodeIdMaybe.IsNone)
					return false;

				var allMatchingFeatures = idToFeature.GetValuesForKey(nodeIdMaybe.Value);

				if(allMatchingFeatures.Count == 0)
					return false;

				var existingMap = node.GetFeature<PortInterfaceMap>().MakeIfNone();
				bool hasChanged = existingMap.Value.AddRange(allMatchingFeatures, it => it.Port, it => it.IfIndex);
				
				if(hasChanged)
					node.SetFeature(existingMap.Value);

				return hasChanged;
			}
		}

		private class FeatureItem : IEquatable<FeatureItem>
		{
			public readonly PortID Port;
			public readonly IfIndex IfIndex;

			/// <summary>
			/// Returns null when either part is missing; the factories pass that null on to
			/// AddWithNullCheck.
			/// </summary>
			public static FeatureItem Create(PortID port, IfIndex ifIndex)
			{
				if(port == null || ifIndex == null)
					return null;
				return new FeatureItem(port, ifIndex);
			}

			private FeatureItem(PortID port, IfIndex ifIndex)
			{
				Port = port;
				IfIndex = ifIndex;
			}

			public bool Equals(FeatureItem other)
			{
				if(other == null)
					return false;
				return Port.IsEqual(other.Port) && IfIndex.IsEqual(other.IfIndex);
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as FeatureItem);
			}

			public override int GetHashCode()
			{
				// Hashes the same two fields that Equals compares. The 16-bit shift keeps swapped
				// hash values apart: hashes 1 and 2 give 1^(2<<16)=131073, but 2 and 1 give
				// 2^(1<<16)=65538.
				return Port.GetHashCode() ^ (IfIndex.GetHashCode() << 16);
			}
		}

		#endregion
	}
}
