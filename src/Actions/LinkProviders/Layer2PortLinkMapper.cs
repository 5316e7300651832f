/*
 * Builds ILinkMapper instances that turn a Layer2DirectLinkTo between two nodes into port-to-port
 * Layer2PortToPortLinkTo links, using link records gathered from a sequence of items. Each factory
 * method projects every item through the supplied selectors into a LinkInfo (source port, target
 * key, target port) and files it in a MultiDictionary under a source key: an STP bridge ID, an IP
 * address, a NodeID or a Sysname. The mapper it returns keeps that dictionary and a node
 * repository. On Map, the mapper resolves both nodes, reads the matching key features, looks up
 * records under the source node's keys and keeps those whose target is among the target node's
 * keys. Ports are then resolved against each node's port-interface and interface-index maps, and
 * every result carries the mapper name.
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
	/// <summary>Utility for converting <see cref="ILinkTo"/> link between the same type within single provider.</summary>
	public static class Layer2PortLinkMapper
	{
		/// <summary>
		/// Bridge-ID variant that stores each item in both directions, so a lookup from either
		/// bridge finds the link oriented from that side. For an item from A to B with ports 3 and
		/// 7, A gets (port 3, B, port 7) and B gets (port 7, A, port 3).
		/// </summary>
		public static ILinkMapper CreateStpBridgeIdToStpBridgeId<T>(
			string name,
			INodeRepository nodeRepository,
			IEnumerable<T> items,
			Func<T, StpBridgeID> getIdSource,
			Func<T, StpBridgeID> getIdTarget,
			Func<T, Layer2PortInfo> getPortSource,
			Func<T, Layer2PortInfo> getPortTarget)
		{
			var linkMap = new MultiDictionary<StpBridgeID, LinkInfo<StpBridgeID>>();
			foreach (var item in items)
			{
				var idSource = getIdSource(item);
				var idTarget = getIdTarget(item);
				var portSource = getPortSource(item);
				var portTarget = getPortTarget(item);
				// Create returns null when a port or the target is missing or both ports are
				// unknown, so these possibly-null records go through AddWithNullCheck rather than
				// a plain add.
				var linkInfo = LinkInfo<StpBridgeID>.Create(portSource, idTarget, portTarget);
				// The reverse record swaps the ports and points back at the source ID, so the
				// target bridge can also act as the lookup side.
				var linkInfoReverse = LinkInfo<StpBridgeID>.Create(portTarget, idSource, portSource);
				linkMap.AddWithNullCheck(idSource, linkInfo);
				linkMap.AddWithNullCheck(idTarget, linkInfoReverse);
			}

			// The filled dictionary is passed by reference to the mapper, which only reads it in
			// Map.
			return new Layer2PortLinkMapperBridgeIdToBridgeId(name, nodeRepository, linkMap);
		}

		/// <summary>
		/// Uses the same two-way filing as the bridge-ID variant, keyed by IP address on both ends.
		/// </summary>
		public static ILinkMapper CreateIpToIp<T>(
			string name,
			INodeRepository nodeRepository,
			IEnumerable<T> items,
			Func<T, IpAddress> getIpSource,
			Func<T, IpAddress> getIpTarget,
			Func<T, Layer2PortInfo> getPortSource,
			Func<T, Layer2PortInfo> getPortTarget)
		{
			var linkMap = new MultiDictionary<IpAddress, LinkInfo<IpAddress>>();
			foreach (var item in items)
			{
				var ipSource = getIpSource(item);
				var ipTarget = getIpTarget(item);
				var portSource = getPortSource(item);
				var portTarget = getPortTarget(item);
				var linkInfo = LinkInfo<IpAddress>.Create(portSource, ipTarget, portTarget);
				var linkInfoReverse = LinkInfo<IpAddress>.Create(portTarget, ipSource, portSource);
				linkMap.AddWithNullCheck(ipSource, linkInfo);
				linkMap.AddWithNullCheck(ipTarget, linkInfoReverse);
			}

			return new Layer2PortLinkMapperIpToIp(name, nodeRepository, linkMap);
		}

		/// <summary>
		/// Stores records only under the source NodeID. A link is found only when the node holding
		/// that NodeID feature is the source of the queried link, and the target side is matched by
		/// IP.
		/// </summary>
		public static ILinkMapper CreateNodeIdToIp<T>(
			string name,
			INodeRepository nodeRepository,
			IEnumerable<T> items,
			Func<T, NodeID> getNodeIdSource,
			Func<T, IpAddress> getIpTarget,
			Func<T, Layer2PortInfo> getPortSource,
			Func<T, Layer2PortInfo> getPortTarget)
		{
			var linkMap = new MultiDictionary<NodeID, LinkInfo<IpAddress>>();
			foreach (var item in items)
			{
				var nodeIdSource = getNodeIdSource(item);
				var ipTarget = getIpTarget(item);
				var portSource = getPortSource(item);
				var portTarget = getPortTarget(item);
				var linkInfo = LinkInfo<IpAddress>.Create(portSource, ipTarget, portTarget);
				linkMap.AddWithNullCheck(nodeIdSource, linkInfo);
			}

			return new Layer2PortLinkMapperNodeIdToIp(name, nodeRepository, linkMap);
		}

		/// <summary>
		/// Works like the NodeID variant but is keyed by Sysname: records are filed one way only,
		/// and the target is matched by IP.
		/// </summary>
		public static ILinkMapper CreateSysnameToIp<T>(
			string name,
			INodeRepository nodeRepository,
			IEnumerable<T> items,
			Func<T, Sysname> getSysnameSource,
			Func<T, IpAddress> getIpTarget,
			Func<T, Layer2PortInfo> getPortSource,
			Func<T, Layer2PortInfo> getPortTarget)
		{
			var linkMap = new MultiDictionary<Sysname, LinkInfo<IpAddress>>();
			foreach (var item in items)
			{
				var sysnameSource = getSysnameSource(item);
				var ipTarget = getIpTarget(item);
				var portSource = getPortSource(item);
				var portTarget = getPortTarget(item);
				var linkInfo = LinkInfo<IpAddress>.Create(portSource, ipTarget, portTarget);
				linkMap.AddWithNullCheck(sysnameSource, linkInfo);
			}

			return new Layer2PortLinkMapperSysnameToIp(name, nodeRepository, linkMap);
		}

		/// <summary>
		/// Immutable record of one link seen from a lookup key's side: the port on that side, the
		/// far end's key and the far end's port. The class constraint lets Create reject a null
		/// target.
		/// </summary>
		private sealed class LinkInfo<TTarget> : IEquatable<LinkInfo<TTarget>>
			where TTarget : class, IEquatable<TTarget>
		{
			public readonly TTarget Target;
			public readonly Layer2PortInfo SourcePort;
			public readonly Layer2PortInfo TargetPort;

			/// <summary>
			/// Create LinkInfo unless a port or the target is missing or both ports are unknown
			/// </summary>
			/// <returns>LinkInfo if created, null otherwise</returns>
			public static LinkInfo<TTarget> Create(
				Layer2PortInfo sourcePort,
				TTarget target,
				Layer2PortInfo targetPort)
			{
				if (sourcePort == null || targetPort == null || target == null)
					return null;
				// A link with one known port is still kept. For example, an unknown source port
				// with a known target port yields a record, but two unknown ports yield null.
				if (sourcePort.IsUnknown() && targetPort.IsUnknown())
					return null;

				return new LinkInfo<TTarget>(sourcePort, target, targetPort);
			}

			/// <summary>
			/// The constructor is private so that Create, with its checks, is the only way to build
			/// an instance.
			/// </summary>
			private LinkInfo(
				Layer2PortInfo sourcePort,
				TTarget target,
				Layer2PortInfo targetPort)
			{
				SourcePort = sourcePort;
				Target = target;
				TargetPort = targetPort;
			}

			public bool Equals(LinkInfo<TTarget> other)
			{
				if (other == null)
					return false;

				// Equality covers the target and both ports, so two records for the same far end
				// on different ports stay distinct.
				return Target.IsEqual(other.Target)
					   && SourcePort.IsEqual(other.SourcePort)
					   && TargetPort.IsEqual(other.TargetPort);
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as LinkInfo<TTarget>);
			}

			/// <summary>
			/// Hashes only the target. This stays consistent with Equals because equal records
			/// always share a target, though all records for one target share a hash value.
			/// </summary>
			public override int GetHashCode()
			{
				return Target.GetHashCode();
			}
		}

		/// <summary>
		/// Mapper for links keyed by STP bridge IDs. A node may carry a list of bridge IDs, so
		/// lookups run over the whole list.
		/// </summary>
		private sealed class Layer2PortLinkMapperBridgeIdToBridgeId : ILinkMapper
		{
			private readonly string name;
			private readonly INodeRepository nodes;
			private readonly MultiDictionary<StpBridgeID, LinkInfo<StpBridgeID>> linksByBridgeId;

			public Layer2PortLinkMapperBridgeIdToBridgeId(
				string name,
				INodeRepository nodeRepository,
				MultiDictionary<StpBridgeID, LinkInfo<StpBridgeID>> linksByBridgeId)
			{
				this.name = name;
				nodes = nodeRepository;
				this.linksByBridgeId = linksByBridgeId;
			}

			/// <summary>
			/// Only Layer2DirectLinkTo inputs are mapped; any other link type, or null, yields an
			/// empty sequence.
			/// </summary>
			public IEnumerable<ILinkTo> Map(ILinkTo unknownLink)
			{
				var link = unknownLink as Layer2DirectLinkTo;

				if (link == null)
					return Enumerable.Empty<ILinkTo>();

				var source = nodes.GetNodeById(link.SourceNodeId);
				var target = nodes.GetNodeById(link.TargetNodeId);

				return GetLinks(source, target);
			}

			private IEnumerable<ILinkTo> GetLinks(INode source, INode target)
			{
				Maybe<StpBridgeIDList> localBridgeIds = source.GetFeature<StpBridgeIDList>(NodeFeatures.StpBridgeID);
				Maybe<StpBridgeIDList> targetIds = target.GetFeature<StpBridgeIDList>(NodeFeatures.StpBridgeID);

				// If either node has no bridge IDs there is nothing to match, so the mapping
				// yields no links.
				if (localBridgeIds.IsNone || targetIds.IsNone)
					return Enumerable.Empty<ILinkTo>();

				// The interface maps are read as Maybe values and passed to Layer2PortInfo.Make
				// unchanged, even when they are absent.
				Maybe<PortInterfaceMap> sourcePortInterfaceMap = source.GetFeature<PortInterfaceMap>(NodeFeatures.PortInterfaceMap);
				Maybe<InterfaceIndexMap> sourceInterfaceIndexMap = source.GetFeature<InterfaceIndexMap>(NodeFeatures.InterfaceIndexMap);

				Maybe<PortInterfaceMap> targetPortInterfaceMap = target.GetFeature<PortInterfaceMap>(NodeFeatures.PortInterfaceMap);
				Maybe<InterfaceIndexMap> targetInterfaceIndexMap = target.GetFeature<InterfaceIndexMap>(NodeFeatures.InterfaceIndexMap);

				// Gathers the records filed under any of the source node's bridge IDs through the
				// MultiDictionary's distinct-values lookup.
				var links = linksByBridgeId.GetDistinctValuesForSourceKeys(localBridgeIds.Value);

				// Keeps only records whose far end is one of the target node's bridge IDs. With
				// source IDs {A} and target IDs {B}, a record under A pointing to C is dropped.
				var commonLinks = links.Where(it => targetIds.Value.Contains(it.Target));

				var results = new List<ILinkTo>();
				foreach (LinkInfo<StpBridgeID> info in commonLinks)
				{
					// Each side's port is resolved with that side's own maps, so source and target
					// interfaces are looked up independently.
					var sourceInterface = Layer2PortInfo.Make(info.SourcePort, sourcePortInterfaceMap, sourceInterfaceIndexMap);
					var targetInterface = Layer2PortInfo.Make(info.TargetPort, targetPortInterfaceMap, targetInterfaceIndexMap);
					// The link runs from the queried source node to the queried target node and
					// carries this mapper's name.
					var link = new Layer2PortToPortLinkTo(source.Id, target.Id, sourceInterface, targetInterface, name);

					results.Add(link);
				}

				// Results are built into a list, so the deferred Where above runs once and the
				// caller receives a materialized sequence.
				return results;
			}
		}

		/// <summary>
		/// IP variant that follows the same flow as the bridge-ID mapper, keyed by each node's
		/// IpAddressList.
		/// </summary>
		private sealed class Layer2PortLinkMapperIpToIp : ILinkMapper
		{
			private readonly string name;
			private readonly INodeRepository nodes;
			private readonly MultiDictionary<IpAddress, LinkInfo<IpAddress>> linksByIp;

			public Layer2PortLinkMapperIpToIp(
				string name,
				INodeRepository nodeRepository,
				MultiDictionary<IpAddress, LinkInfo<IpAddress>> linksByIp)
			{
				this.name = name;
				nodes = nodeRepository;
				this.linksByIp = linksByIp;
			}

			public IEnumerable<ILinkTo> Map(ILinkTo unknownLink)
			{
				var link = unknownLink as Layer2DirectLinkTo;

				if (link == null)
					return Enumerable.Empty<ILinkTo>();

				var source = nodes.GetNodeById(link.SourceNodeId);
				var target = nodes.GetNodeById(link.TargetNodeId);

				return GetLinks(source, target);
			}

			private IEnumerable<ILinkTo> GetLinks(INode source, INode target)
			{
				IpAddressList sourceIps = source.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
				IpAddressList targetIps = target.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;

				Maybe<PortInterfaceMap> sourcePortInterfaceMap = source.GetFeature<PortInterfaceMap>(NodeFeatures.PortInterfaceMap);
				Maybe<InterfaceIndexMap> sourceInterfaceIndexMap = source.GetFeature<InterfaceIndexMap>(NodeFeatures.InterfaceIndexMap);

				Maybe<PortInterfaceMap> targetPortInterfaceMap = target.GetFeature<PortInterfaceMap>(NodeFeatures.PortInterfaceMap);
				Maybe<InterfaceIndexMap> targetInterfaceIndexMap = target.GetFeature<InterfaceIndexMap>(NodeFeatures.InterfaceIndexMap);

				// Collects the records under every source IP; the next step filters them to those
				// pointing at one of the target's IPs.
				var links = linksByIp.GetDistinctValuesForSourceKeys(sourceIps);

				var commonLinks = links.Where(it => targetIps.Contains(it.Target));

				var results = new List<ILinkTo>();
				foreach (LinkInfo<IpAddress> info in commonLinks)
				{
					var sourceInterface = Layer2PortInfo.Make(info.SourcePort, sourcePortInterfaceMap, sourceInterfaceIndexMap);
					var targetInterface = Layer2PortInfo.Make(info.TargetPort, targetPortInterfaceMap, targetInterfaceIndexMap);
					var link = new Layer2PortToPortLinkTo(source.Id, target.Id, sourceInterface, targetInterface, name);

					results.Add(link);
				}

				return results;
			}
		}

		/// <summary>
		/// Mapper for one-way records keyed by the source node's NodeID feature and pointing at an
		/// IP address of the far node.
		/// </summary>
		private sealed class Layer2PortLinkMapperNodeIdToIp : ILinkMapper
		{
			private readonly string name;
			private readonly INodeRepository nodes;
			private readonly MultiDictionary<NodeID, LinkInfo<IpAddress>> linksByNode;

			public Layer2PortLinkMapperNodeIdToIp(
				string name,
				INodeRepository nodeRepository,
				MultiDictionary<NodeID, LinkInfo<IpAddress>> linksByNode)
			{
				this.name = name;
				nodes = nodeRepository;
				this.linksByNode = linksByNode;
			}

			public IEnumerable<ILinkTo> Map(ILinkTo unknownLink)
			{
				var link = unknownLink as Layer2DirectLinkTo;

				if (link == null)
					return Enumerable.Empty<ILinkTo>();

				var source = nodes.GetNodeById(link.SourceNodeId);
				var target = nodes.GetNodeById(link.TargetNodeId);

				return GetLinks(source, target);
			}

			private IEnumerable<ILinkTo> GetLinks(INode source, INode target)
			{
				Maybe<NodeID> sourceNodeId = source.GetFeature<NodeID>(NodeFeatures.NodeID);

				// A source node without a NodeID feature has no key to look up, so no links come
				// back.
				if (sourceNodeId.IsNone)
					return Enumerable.Empty<ILinkTo>();

				IpAddressList targetIps = target.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;

				Maybe<PortInterfaceMap> sourcePortInterfaceMap = source.GetFeature<PortInterfaceMap>(NodeFeatures.PortInterfaceMap);
				Maybe<InterfaceIndexMap> sourceInterfaceIndexMap = source.GetFeature<InterfaceIndexMap>(NodeFeatures.InterfaceIndexMap);

				Maybe<PortInterfaceMap> targetPortInterfaceMap = target.GetFeature<PortInterfaceMap>(NodeFeatures.PortInterfaceMap);
				Maybe<InterfaceIndexMap> targetInterfaceIndexMap = target.GetFeature<InterfaceIndexMap>(NodeFeatures.InterfaceIndexMap);

				// A single-key lookup, unlike the list-based variants, since the NodeID feature is
				// one value rather than a list.
				var links = linksByNode.GetValuesForKey(sourceNodeId.Value);

				// Keeps the records whose target IP belongs to the target node.
				var commonLinks = links.Where(it => targetIps.Contains(it.Target));

				var results = new List<ILinkTo>();
				foreach (LinkInfo<IpAddress> info in commonLinks)
				{
					var sourceInterface = Layer2PortInfo.Make(info.SourcePort, sourcePortInterfaceMap, sourceInterfaceIndexMap);
					var targetInterface = Layer2PortInfo.Make(info.TargetPort, targetPortInterfaceMap, targetInterfaceIndexMap);
					var link = new Layer2PortToPortLinkTo(source.Id, target.Id, sourceInterface, targetInterface, name);

					results.Add(link);
				}

				return results;
			}
		}

		/// <summary>
		/// Mapper for one-way records keyed by the source node's Sysname and pointing at an IP
		/// address of the far node.
		/// </summary>
		private sealed class Layer2PortLinkMapperSysnameToIp : ILinkMapper
		{
			private readonly string name;
			private readonly INodeRepository nodes;
			private readonly MultiDictionary<Sysname, LinkInfo<IpAddress>> linksBySysname;

			public Layer2PortLinkMapperSysnameToIp(
				string name,
				INodeRepository nodeRepository,
				MultiDictionary<Sysname, LinkInfo<IpAddress>> linksBySysname)
			{
				this.name = name;
				nodes = nodeRepository;
				this.linksBySysname = linksBySysname;
			}

			public IEnumerable<ILinkTo> Map(ILinkTo unknownLink)
			{
				var link = unknownLink as Layer2DirectLinkTo;

				if (link == null)
					return Enumerable.Empty<ILinkTo>();

				var source = nodes.GetNodeById(link.SourceNodeId);
				var target = nodes.GetNodeById(link.TargetNodeId);

				return GetLinks(source, target);
			}

			private IEnumerable<ILinkTo> GetLinks(INode source, INode target)
			{
				Maybe<Sysname> sourceSysname = source.GetFeature<Sysname>(NodeFeatures.Sysname);
				IpAddressList targetIps = target.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;

				Maybe<PortInterfaceMap> sourcePortInterfaceMap = source.GetFeature<PortInterfaceMap>(NodeFeatures.PortInterfaceMap);
				Maybe<InterfaceIndexMap> sourceInterfaceIndexMap = source.GetFeature<InterfaceIndexMap>(NodeFeatures.InterfaceIndexMap);

				Maybe<PortInterfaceMap> targetPortInterfaceMap = target.GetFeature<PortInterfaceMap>(NodeFeatures.PortInterfaceMap);
				Maybe<InterfaceIndexMap> targetInterfaceIndexMap = target.GetFeature<InterfaceIndexMap>(NodeFeatures.InterfaceIndexMap);

				var links = linksBySysname.GetValuesForKey(sourceSysname);

				// Filters to the records whose target IP is among the target node's addresses
				// before building the port-to-port links.
				var commonLinks = links.Where(it => targetIps.Contains(it.Target));

				var results = new List<ILinkTo>();
				foreach (LinkInfo<IpAddress> info in commonLinks)
				{
					var sourceInterface = Layer2PortInfo.Make(info.SourcePort, sourcePortInterfaceMap, sourceInterfaceIndexMap);
					var targetInterface = Layer2PortInfo.Make(info.TargetPort, targetPortInterfaceMap, targetInterfaceIndexMap);
					var link = new Layer2PortToPortLinkTo(source.Id, target.Id, sourceInterface, targetInterface, name);

					results.Add(link);
				}

				// Returned as a filled list, as in the other mappers, so the filter is not re-run
				// when the caller enumerates the result.
				return results;
			}
		}
	}
}
