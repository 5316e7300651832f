/*
 * Builds feature providers that fill a node's CAM table with port/MAC pairs taken from arbitrary
 * caller items through selector functions. Each factory runs once over the items and indexes the
 * pairs in a MultiDictionary, keyed either by NodeID or by IP address. The provider it returns
 * uses that index in AddFeatures. There it looks up the node's NodeID or IP list and merges the
 * matching pairs into the node's CamTable. It then reports whether the node gained anything.
 */
using System;
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.FeatureProviders
{
	public static class CamTableFeatureProvider
	{
		/// <summary>
		/// Builds an index from NodeID to the port/MAC pairs seen for it. For example, items (N1,
		/// P1, M1) and (N1, P2, M2) give N1 → {P1/M1, P2/M2}.
		/// </summary>
		public static IFeatureProvider CreateByNodeID<T>(IEnumerable<T> items,
			Func<T, NodeID> getNodeIdFunc, Func<T, PortID> getPortFunc, Func<T, MacAddress> getMacFunc)
		{
			var nodeIdToItem = new MultiDictionary<NodeID, FeatureItem>();
			foreach (var item in items)
			{
				NodeID id = getNodeIdFunc(item);
				PortID port = getPortFunc(item);
				MacAddress mac = getMacFunc(item);
				// A pair needs both parts, so an item missing its port or MAC is dropped here. The
				// node ID gets no local check and goes straight to AddWithNullCheck.
				if (port != null && mac != null)
				{
					var featureItem = FeatureItem.Create(port, mac);
					nodeIdToItem.AddWithNullCheck(id, featureItem);
				}
			}

			return new CamTableFeatureProviderByNodeID(nodeIdToItem);
		}

		/// <summary>
		/// Same build as CreateByNodeID, but keyed by the item's IP address. This lets a node be
		/// matched through any of its addresses.
		/// </summary>
		public static IFeatureProvider CreateByIpAddress<T>(IEnumerable<T> items,
			Func<T, IpAddress> getIpFunc, Func<T, PortID> getPortFunc, Func<T, MacAddress> getMacFunc)
		{
			var ipToItem = new MultiDictionary<IpAddress, FeatureItem>();
			foreach (var item in items)
			{
				IpAddress ip = getIpFunc(item);
				PortID port = getPortFunc(item);
				MacAddress mac = getMacFunc(item);
				if (port != null && mac != null)
				{
					var featureItem = FeatureItem.Create(port, mac);
					ipToItem.AddWithNullCheck(ip, featureItem);
				}
			}

			return new CamTableFeatureProviderByIp(ipToItem);
		}

		private class CamTableFeatureProviderByNodeID : IFeatureProvider
		{
			private readonly MultiDictionary<NodeID, FeatureItem> nodeIdToItem;

			public CamTableFeatureProviderByNodeID(MultiDictionary<NodeID, FeatureItem> nodeIdToItem)
			{
				this.nodeIdToItem = nodeIdToItem;
			}

			/// <summary>
			/// Looks pairs up under the node's NodeID feature. When nothing matches it returns
			/// false and leaves CamTable untouched.
			/// </summary>
			public bool AddFeatures(INode node)
			{
				var nodeID = node.GetFeature<NodeID>(NodeFeatures.NodeID);
				var items = nodeIdToItem.GetValuesForKey(nodeID);
				if (items.Count > 0)
				{
					var camTable = node.GetFeature<CamTable>(NodeFeatures.CamTable);
					// MakeIfNone supplies a table to add into when the node has no CamTable yet.
					camTable = camTable.MakeIfNone();
					bool changed = camTable.Value.AddRange(items, it => it.Port, it => it.Mac);
					// The feature is written back only when AddRange reports an addition. The
					// return value therefore tells the caller whether this call changed the node.
					if (changed)
					{
						node.SetFeature(camTable.Value);
					}

					return changed;
				}

				return false;
			}
		}


		private class CamTableFeatureProviderByIp : IFeatureProvider
		{
			private readonly MultiDictionary<IpAddress, FeatureItem> ipToItem;

			public CamTableFeatureProviderByIp(MultiDictionary<IpAddress, FeatureItem> ipToItem)
			{
				this.ipToItem = ipToItem;
			}

			public bool AddFeatures(INode node)
			{
				var nodeIps = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
				// Collects distinct pairs across all of the node's IPs. A pair indexed under two
				// of its addresses counts once.
				var items = ipToItem.GetDistinctValuesForSourceKeys(nodeIps);
				if (items.Count == 0)
				{
					return false;
				}
				var camTable = node.GetFeature<CamTable>(NodeFeatures.CamTable);
				camTable = camTable.MakeIfNone();
				bool changed = camTable.Value.AddRange(items, it => it.Port, it => it.Mac);
				if (changed)
				{
					node.SetFeature(camTable.Value);
				}

				return changed;
			}
		}

		/// <summary>
		/// A port/MAC pair used as an index value. Equality compares both parts with IsEqual, and
		/// the hash XORs both hashes.
		/// </summary>
		private struct FeatureItem : IEquatable<FeatureItem>
		{
			public readonly PortID Port;
			public readonly MacAddress Mac;

			public static FeatureItem Create(PortID port, MacAddress mac)
			{
				return new FeatureItem(port, mac);
			}

			private FeatureItem(PortID port, MacAddress mac) : this()
			{
				Port = port;
				Mac = mac;
			}

			public bool Equals(FeatureItem other)
			{
				return Port.IsEqual(other.Port) && Mac.IsEqual(other.Mac);
			}

			public override bool Equals(object obj)
			{
				return Equals((FeatureItem)obj);
			}

			public override int GetHashCode()
			{
				return Port.GetHashCode() ^ Mac.GetHashCode();
			}

			public override string ToString()
			{
				return string.Format("Port: {0}; MAC: {1}", Port, Mac);
			}
		}
	}
}
