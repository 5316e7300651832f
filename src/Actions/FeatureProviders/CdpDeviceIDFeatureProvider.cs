/*
 * Builds feature providers that relate a node's CDP device IDs to its sysname, IP addresses or
 * NodeID, using caller items projected by selector functions. The sysname and IP factories fill a
 * BidirectionalMap, which the providers query in both directions. Through it, a value a node
 * already has can pull in its counterpart and then the counterpart's other associations. The
 * NodeID factory keeps one device ID per NodeID in a plain dictionary. Every AddFeatures adds only
 * missing values and returns whether the node changed.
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
	public static class CdpDeviceIDFeatureProvider
	{
		private static readonly Log log = new Log();

		private sealed class CdpDeviceIdBySysname : IFeatureProvider
		{
			private readonly BidirectionalMap<CdpDeviceID, Sysname> deviceIdToSysname;

			public CdpDeviceIdBySysname(BidirectionalMap<CdpDeviceID, Sysname> deviceIdToSysname)
			{
				this.deviceIdToSysname = deviceIdToSysname;
			}

			public bool AddFeatures(INode node)
			{
				// Two steps run in order: first the sysname is resolved from the known device IDs,
				// then more device IDs are resolved from the sysname. With D1→S and D2→S, a node
				// holding only D1 gains sysname S and then D2 in one call.
				bool changed = false;
				var cdpDeviceIDList = node.GetFeature<CdpDeviceIDList>(NodeFeatures.CdpDeviceIDList);
				IReadOnlySet<Sysname> sysnames = deviceIdToSysname.GetDistinctValuesForSourceKeys(cdpDeviceIDList.ToSequence());


				if (sysnames.Count > 0)
				{
					// Conflicting sysnames are only logged. The first one the set yields is then
					// used.
					if (sysnames.Count > 1)
					{
						log.WarnFormat("Found more than one Sysname by CdpDeviceID for node {0}", node.Id);
						LogMoreSysnames(cdpDeviceIDList.ToSequence());
					}
					// SetFeatureIfMissing keeps a sysname the node already has instead of
					// overwriting it.
					changed |= node.SetFeatureIfMissing(sysnames.FirstOrDefault());
				}

				// The feature is read again so that a sysname set just above is used for the
				// reverse lookup.
				var sysnameFeature = node.GetFeature<Sysname>(NodeFeatures.Sysname);
				IReadOnlySet<CdpDeviceID> deviceIds = deviceIdToSysname.GetValuesForDestination(sysnameFeature);
				cdpDeviceIDList = cdpDeviceIDList.MakeIfNone();
				bool added = cdpDeviceIDList.Value.AddRange(deviceIds);
				if (added)
				{
					node.SetFeature(cdpDeviceIDList.Value);
					changed = true;
				}

				return changed;
			}

			private void LogMoreSysnames(IEnumerable<CdpDeviceID> ids)
			{
				// The per-ID walk runs only when debug logging is on, so the extra map lookups
				// happen only when they will be written.
				if (log.IsDebugEnabled)
				{
					foreach (var deviceId in ids)
					{
						foreach (var sysname in deviceIdToSysname.GetValuesForSource(deviceId))
						{
							log.DebugFormat("CdpDeviceID {0} associated with Sysname {1}.", deviceId.ToString(), sysname.ToString());
						}
					}
				}
			}
		}

		private sealed class CdpDeviceIdByIp : IFeatureProvider
		{
			private readonly BidirectionalMap<IpAddress, CdpDeviceID> ipToDeviceId;

			public CdpDeviceIdByIp(BidirectionalMap<IpAddress, CdpDeviceID> ipToDeviceId)
			{
				this.ipToDeviceId = ipToDeviceId;
			}

			public bool AddFeatures(INode node)
			{
				// Maps the node's IPs to device IDs and then maps those device IDs back to IPs.
				// With IP1→D1 and IP2→D1, a node with IP1 gains D1 and then IP2.
				bool changed = false;
				var ips = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
				var cdpDeviceIDList = node.GetFeature<CdpDeviceIDList>(NodeFeatures.CdpDeviceIDList);
				var ids = ipToDeviceId.GetDistinctValuesForSourceKeys(ips);
				cdpDeviceIDList = cdpDeviceIDList.MakeIfNone();
				changed |= cdpDeviceIDList.Value.AddRange(ids);
				if (changed)
				{
					node.SetFeature(cdpDeviceIDList.Value);
				}

				// The reverse lookup uses the whole list, including device IDs the node held
				// before this call.
				IEnumerable<IpAddress> resolvedIps = ipToDeviceId.GetValuesForDestinationKeys(cdpDeviceIDList.Value);
				// Resolved IPs are added to the IpAddressList value read from the node. Any
				// addition also makes the result true.
				changed |= ips.AddRange(resolvedIps);

				return changed;
			}
		}

		public static IFeatureProvider CreateBySysname<T>(
			IEnumerable<T> items, Func<T, CdpDeviceID> getDeviceIdFunc, Func<T, Sysname> getSysnameFunc)
		{
			var deviceIdToSysname = new BidirectionalMap<CdpDeviceID, Sysname>();
			foreach (var item in items)
			{
				CdpDeviceID deviceID = getDeviceIdFunc(item);
				Sysname sysname = getSysnameFunc(item);

				deviceIdToSysname.AddSrcToDestWithNullCheck(deviceID, sysname);
			}

			return new CdpDeviceIdBySysname(deviceIdToSysname);
		}

		public static IFeatureProvider CreateByIpAddress<T>(
			IEnumerable<T> items, Func<T, IpAddress> getIpFunc, Func<T, CdpDeviceID> getDeviceIDFunc)
		{
			var ipToDeviceId = new BidirectionalMap<IpAddress, CdpDeviceID>();
			foreach (var item in items)
			{
				IpAddress ip = getIpFunc(item);
				CdpDeviceID deviceID = getDeviceIDFunc(item);

				ipToDeviceId.AddSrcToDestWithNullCheck(ip, deviceID);
			}

			return new CdpDeviceIdByIp(ipToDeviceId);
		}

		public static IFeatureProvider CreateByNodeID<T>(
			IEnumerable<T> items, Func<T, NodeID> getNodeIDFunc, Func<T, CdpDeviceID> getDeviceIDFunc)
		{
			// Keeps one device ID per NodeID. Items with a null NodeID or device ID are skipped.
			var nodeIDToDeviceIDs = new Dictionary<NodeID, CdpDeviceID>();
			foreach (var item in items)
			{
				NodeID id = getNodeIDFunc(item);
				CdpDeviceID deviceID = getDeviceIDFunc(item);
				if (id != null && deviceID != null)
				{
					// The first device ID seen for a NodeID wins. A later different one is logged
					// and dropped, and a repeat of the same one is ignored silently.
					if (nodeIDToDeviceIDs.ContainsKey(id))
					{
						var dupDevID = nodeIDToDeviceIDs[id];
						if (!dupDevID.IsEqual(deviceID))
						{
							log.WarnFormat("There is already CdpDeviceID for NodeID {0}. Current value {1}. New value {2}.",
								id, dupDevID, deviceID);
						}
					}
					else
					{
						nodeIDToDeviceIDs.Add(id, deviceID);
					}
				}
			}

			return new CdpDeviceIDByNodeID(nodeIDToDeviceIDs);
		}

		private sealed class CdpDeviceIDByNodeID : IFeatureProvider
		{
			private readonly Dictionary<NodeID, CdpDeviceID> idToDeviceId;

			public CdpDeviceIDByNodeID(Dictionary<NodeID, CdpDeviceID> idToDeviceId)
			{
				this.idToDeviceId = idToDeviceId;
			}

			public bool AddFeatures(INode node)
			{
				var nodeId = node.GetFeature<NodeID>(NodeFeatures.NodeID);
				// A node without a NodeID cannot be matched, so it returns false at once.
				if (nodeId.IsNone)
				{
					return false;
				}

				var deviceId = idToDeviceId.GetValueOrNull(nodeId.Value);
				if (deviceId != null)
				{
					var cdpDeviceIDList = node.GetFeature<CdpDeviceIDList>(NodeFeatures.CdpDeviceIDList);
					cdpDeviceIDList = cdpDeviceIDList.MakeIfNone();
					// AddAndCheck reports whether the ID was new. The feature is written and true
					// returned only in that case.
					if (cdpDeviceIDList.Value.AddAndCheck(deviceId))
					{
						node.SetFeature(cdpDeviceIDList.Value);
						return true;
					}
				}

				return false;
			}
		}
	}
}
