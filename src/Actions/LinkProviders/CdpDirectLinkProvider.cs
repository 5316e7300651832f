/*
 * Builds link providers that join topology nodes through a fixed pairing of CDP device IDs with a
 * second key: a NodeID, a Sysname, another device ID, or an IP address. Each factory method turns
 * caller items into a BidirectionalMap of key pairs and hands it to a private provider class. A
 * provider learns nodes through Actualize and RejectDuplicate, which index each node's keys
 * against its NID. GetLinksToCurrentNodes and GetNewNode then read the map in both directions and
 * check the results against those indexes, so their answers reflect only nodes indexed before the
 * call.
 */
using System;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;
using System.Collections.Generic;

namespace ValteMex.Orion.Topology.Framework.Actions.LinkProviders
{
    /// <summary>
    /// Holds only factory methods; every provider returned gets a map built for that call and its
    /// own fresh indexes, so no state is shared between providers.
    /// </summary>
    public static class CdpDirectLinkProvider
    {
        /// <summary>
        /// Each item contributes one device-ID-to-NodeID pair, taken from the two selectors in that
        /// order. The items sequence is enumerated once here and only the finished map reaches the
        /// provider.
        /// </summary>
        public static ILinkProvider CreateByNodeId<T>(string name, bool generateNewNodes, INodeFactory nodeFactory,
            IEnumerable<T> items,
            Func<T, CdpDeviceID> getDeviceIdFunc,
            Func<T, NodeID> getNodeIdFunc)
        {
            var deviceIdToNodeId = new BidirectionalMap<CdpDeviceID, NodeID>();
            foreach (var i in items)
            {
                var deviceId = getDeviceIdFunc.Invoke(i);
                var nodeId = getNodeIdFunc.Invoke(i);
                deviceIdToNodeId.AddSrcToDestWithNullCheck(deviceId, nodeId);
            }
            return new CdpDirectLinkProviderByNodeId(name, generateNewNodes, nodeFactory, deviceIdToNodeId);
        }

        /// <summary>
        /// Same construction as CreateByNodeId, but each device ID is paired with a Sysname, so
        /// links are matched by system name instead of NodeID.
        /// </summary>
        public static ILinkProvider CreateBySysname<T>(string name, bool generateNewNodes, INodeFactory nodeFactory,
            IEnumerable<T> items,
            Func<T, CdpDeviceID> getDeviceIdFunc,
            Func<T, Sysname> getSysnameFunc)
        {
            var deviceIdToSysname = new BidirectionalMap<CdpDeviceID, Sysname>();
            foreach (var i in items)
            {
                var deviceId = getDeviceIdFunc.Invoke(i);
                var sysname = getSysnameFunc.Invoke(i);
                deviceIdToSysname.AddSrcToDestWithNullCheck(deviceId, sysname);
            }
            return new CdpDirectLinkProviderBySysname(name, generateNewNodes, nodeFactory, deviceIdToSysname);
        }

        /// <summary>
        /// Pairs a source device ID with a target device ID per item. Links are found from either
        /// end of a pair; the side only decides which branch of GetNewNode reports an unindexed
        /// device first.
        /// </summary>
        public static ILinkProvider CreateByCdpDeviceID<T>(string name, bool generateNewNodes, INodeFactory nodeFactory,
            IEnumerable<T> items,
            Func<T, CdpDeviceID> getSourceDeviceIdFunc,
            Func<T, CdpDeviceID> getTargetDeviceIdFunc)
        {
            var deviceIdToDeviceId = new BidirectionalMap<CdpDeviceID, CdpDeviceID>();
            foreach (var i in items)
            {
                var sourceDeviceId = getSourceDeviceIdFunc.Invoke(i);
                var targetDeviceId = getTargetDeviceIdFunc.Invoke(i);
                deviceIdToDeviceId.AddSrcToDestWithNullCheck(sourceDeviceId, targetDeviceId);
            }
            return new CdpDirectLinkProviderByCdpDeviceId(name, generateNewNodes, nodeFactory, deviceIdToDeviceId);
        }

        /// <summary>
        /// The selector order is reversed here: getIpFunc supplies the map's source side and the
        /// device ID its destination side.
        /// </summary>
        public static ILinkProvider CreateByIpAddress<T>(string name, bool generateNewNodes, INodeFactory nodeFactory, 
            IEnumerable<T> items, 
            Func<T, IpAddress> getIpFunc,
            Func<T, CdpDeviceID> getDeviceIdFunc)
        {
            var ipToDeviceId = new BidirectionalMap<IpAddress, CdpDeviceID>();
            foreach (var i in items)
            {
                var ip = getIpFunc.Invoke(i);
                var deviceId = getDeviceIdFunc.Invoke(i);
                ipToDeviceId.AddSrcToDestWithNullCheck(ip, deviceId);
            }
            return new CdpDirectLinkProviderByIpAddress(name, generateNewNodes, nodeFactory, ipToDeviceId);
        }

        #region Implementation

        /// <summary>
        /// Indexes nodes by CDP device ID and by NodeID, and links a node to any indexed node whose
        /// key is paired with one of its own keys in deviceIdToNodeId.
        /// </summary>
        private class CdpDirectLinkProviderByNodeId : ILinkProvider, ITopologyPhaseAction
        {
            private readonly string name;
            private readonly bool generateNewNodes;
	        private readonly BidirectionalMap<CdpDeviceID, NodeID> deviceIdToNodeId;
	        /// <summary>
	        /// Reverse indexes from a key to the NIDs of nodes carrying it; several nodes may share
	        /// a key. They only grow, through Actualize and RejectDuplicate.
	        /// </summary>
	        private readonly MultiDictionary<CdpDeviceID, NID> nodesByDeviceId = new MultiDictionary<CdpDeviceID, NID>();
            private readonly MultiDictionary<NodeID, NID> nodesByNodeId = new MultiDictionary<NodeID, NID>();
	        private readonly INodeFactory nodeFactory;

            public bool CanGenerateNodes
            {
                get { return generateNewNodes; }
            }

            public CdpDirectLinkProviderByNodeId(string name, bool generateNewNodes,
                INodeFactory nodeFactory,
	            BidirectionalMap<CdpDeviceID, NodeID> deviceIdToNodeId)
			{
                this.name = name;
                this.generateNewNodes = generateNewNodes;
                this.deviceIdToNodeId = deviceIdToNodeId;
                this.nodeFactory = nodeFactory;
                
            }

            /// <summary>
            /// Must run for a node before other nodes can find it through GetLinksToCurrentNodes,
            /// and before GetNewNode treats its keys as known.
            /// </summary>
            public void Actualize(INode nodeInfo)
            {
                ActualizeForId(nodeInfo, nodeInfo.Id);
            }

            /// <summary>
            /// Kept separate from Actualize so RejectDuplicate can record one node's keys under
            /// another node's id. Each device ID in the node's list is indexed to nodeId, and the
            /// NodeID feature is added as well.
            /// </summary>
            private void ActualizeForId(INode nodeInfo, NID nodeId)
            {
                Maybe<CdpDeviceIDList> deviceIds = nodeInfo.GetFeature<CdpDeviceIDList>();
                Maybe<NodeID> nodeIdFeature = nodeInfo.GetFeature<NodeID>();
                nodesByDeviceId.AddRange(deviceIds.ToSequence(), it => it, _ => nodeId);
                nodesByNodeId.Add(nodeIdFeature, nodeId);
            }

            /// <summary>
            /// Searches in two directions and merges the hits in a set, so a node reached both ways
            /// yields one link. Example: node A was actualized with device ID D1, the map holds
            /// D1→N7, and node B has NodeID N7. For B the backward step maps N7 to D1, finds A, and
            /// a link from B to A is returned.
            /// </summary>
            public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
            {
                var deviceIdsFeature = nodeInfo.GetFeature<CdpDeviceIDList>();
                var nodeIdFeature = nodeInfo.GetFeature<NodeID>();

                var foundNodes = new HashSet<NID>();

                // Forward: the node's device IDs become their paired NodeIDs, then the indexed
                // nodes carrying those NodeIDs.
                var devicesOfCdpNodeIds = deviceIdToNodeId.GetValuesForSourceKeys(deviceIdsFeature.ToSequence());
                var foundNodesByDeviceId = nodesByNodeId.GetDistinctValuesForSourceKeys(devicesOfCdpNodeIds);
                foundNodes.UnionWith(foundNodesByDeviceId);

                // Backward: the node's own NodeID becomes the device IDs paired with it, then the
                // indexed nodes listing those device IDs.
                var cdpNodeIdsOfDevice = deviceIdToNodeId.GetValuesForDestination(nodeIdFeature);
                var foundNodesByNodeId = nodesByDeviceId.GetDistinctValuesForSourceKeys(cdpNodeIdsOfDevice);
                foundNodes.UnionWith(foundNodesByNodeId);

                // Drops the node itself, which matches its own keys once actualized. Select is
                // deferred, so the links are built when the caller enumerates the result.
                var foundLinks = foundNodes.Where(it => it != nodeInfo.Id)
                    .Select(it => new Layer2DirectLinkTo(nodeInfo.Id, it));

                return foundLinks;
            }

            /// <summary>
            /// Proposes at most one node per call, for the first paired key that no indexed node
            /// carries, trying the forward direction before the backward one. Example: the map
            /// holds D1→N7, the current node lists D1, and no node is indexed with N7, so the
            /// result is a new node given NodeID N7. Once that node is actualized, N7 counts as
            /// known and this branch yields nothing.
            /// </summary>
            public Maybe<INode> GetNewNode(INode nodeInfo)
            {
                if (!generateNewNodes)
                    return Maybe.None<INode>();

                var deviceIds = nodeInfo.GetFeature<CdpDeviceIDList>();
                var nodeIds = nodeInfo.GetFeature<NodeID>();

                var knownDeviceIds = deviceIdToNodeId.GetValuesForSourceKeys(deviceIds.ToSequence());
                var unknownNodeId = knownDeviceIds.FirstOrDefault(it => nodesByNodeId.DoesNotContainKey(it));
                // Null means the node has no paired device IDs or every paired NodeID is already
                // indexed.
                if (unknownNodeId != null)
                {
                    var newNode = nodeFactory.Create();
                    newNode.SetFeature(unknownNodeId);
                    return Maybe.Some(newNode);
                }

                var knownNodeIds = deviceIdToNodeId.GetValuesForDestination(nodeIds);
                var unknownDeviceId = knownNodeIds.FirstOrDefault(it => nodesByDeviceId.DoesNotContainKey(it));
                if (unknownDeviceId != null)
                {
                    var newNode = nodeFactory.Create();
                    // The new node gets a device-ID list holding just the one unknown ID.
                    var newDeviceIdFeature = HashSetBasedFeature<CdpDeviceID>.FromItem<CdpDeviceIDList>(unknownDeviceId);
                    newNode.SetFeature(newDeviceIdFeature);
                    return Maybe.Some(newNode);
                }

                return Maybe.None<INode>();
            }

            /// <summary>
            /// Indexes both nodes under the existing node's id. Any key that only the duplicate
            /// carried now resolves to the existing node in link lookups and no longer counts as
            /// unknown in GetNewNode.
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
        /// Same design as the NodeID provider, with Sysname as the second key; lookups and node
        /// generation follow the same two directions.
        /// </summary>
        private class CdpDirectLinkProviderBySysname : ILinkProvider, ITopologyPhaseAction
        {
            private readonly string name;
            private readonly bool generateNewNodes;
	        private readonly BidirectionalMap<CdpDeviceID, Sysname> deviceIdToSysname;
	        private readonly MultiDictionary<CdpDeviceID, NID> nodesByDeviceId = new MultiDictionary<CdpDeviceID, NID>();
            private readonly MultiDictionary<Sysname, NID> nodesBySysname = new MultiDictionary<Sysname, NID>();
	        private readonly INodeFactory nodeFactory;

            public bool CanGenerateNodes
            {
                get { return generateNewNodes; }
            }

            public CdpDirectLinkProviderBySysname(string name, bool generateNewNodes,
                INodeFactory nodeFactory,
	            BidirectionalMap<CdpDeviceID, Sysname> deviceIdToSysname)
			{
                this.name = name;
                this.generateNewNodes = generateNewNodes;
                this.deviceIdToSysname = deviceIdToSysname;
                this.nodeFactory = nodeFactory;
            }

            public void Actualize(INode nodeInfo)
            {
                ActualizeForId(nodeInfo, nodeInfo.Id);
            }

            void ActualizeForId(INode nodeInfo, NID nodeId)
            {
                Maybe<CdpDeviceIDList> deviceIds = nodeInfo.GetFeature<CdpDeviceIDList>();
                Maybe<Sysname> systemNames = nodeInfo.GetFeature<Sysname>();
                nodesByDeviceId.AddRange(deviceIds.ToSequence(), it => it, _ => nodeId);
                nodesBySysname.Add(systemNames, nodeId);
            }

            public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
            {
                var deviceIdsFeature = nodeInfo.GetFeature<CdpDeviceIDList>();
                var systemNameFeature = nodeInfo.GetFeature<Sysname>();

                var foundNodes = new HashSet<NID>();

                // Forward: device IDs to paired sysnames to nodes indexed with those sysnames.
                var devicesOfCdpSysnames = deviceIdToSysname.GetValuesForSourceKeys(deviceIdsFeature.ToSequence());
                var foundNodesBySysname = nodesBySysname.GetDistinctValuesForSourceKeys(devicesOfCdpSysnames);
                foundNodes.UnionWith(foundNodesBySysname);
                
                // Backward: this node's sysname to its paired device IDs to nodes listing them.
                var cdpSysnamesOfDevice = deviceIdToSysname.GetValuesForDestination(systemNameFeature);
                var foundNodesForSysname = nodesByDeviceId.GetDistinctValuesForSourceKeys(cdpSysnamesOfDevice);
                foundNodes.UnionWith(foundNodesForSysname);

                var foundLinks = foundNodes.Where(it => it != nodeInfo.Id)
                    .Select(it => new Layer2DirectLinkTo(nodeInfo.Id, it));

                return foundLinks;
            }

            public Maybe<INode> GetNewNode(INode nodeInfo)
            {
                if (!generateNewNodes) 
                    return Maybe.None<INode>();

                var deviceIds = nodeInfo.GetFeature<CdpDeviceIDList>();
                var systemName = nodeInfo.GetFeature<Sysname>();

                var knownDeviceIds = deviceIdToSysname.GetValuesForSourceKeys(deviceIds.ToSequence());
                // A paired sysname that no node carries yet goes to a new node; device IDs are
                // considered only when every such sysname is known.
                var unknownSysname = knownDeviceIds.FirstOrDefault(it => nodesBySysname.DoesNotContainKey(it));
                if (unknownSysname != null)
                {
                    var newNode = nodeFactory.Create();
                    newNode.SetFeature(unknownSysname);
                    return Maybe.Some(newNode);
                }

                var knownSysnames = deviceIdToSysname.GetValuesForDestination(systemName);
                var unknownDeviceId = knownSysnames.FirstOrDefault(it => nodesByDeviceId.DoesNotContainKey(it));
                if (unknownDeviceId != null)
                {
                    var newNode = nodeFactory.Create();
                    var newDeviceIdFeature = HashSetBasedFeature<CdpDeviceID>.FromItem<CdpDeviceIDList>(unknownDeviceId);
                    newNode.SetFeature(newDeviceIdFeature);
                    return Maybe.Some(newNode);
                }

                return Maybe.None<INode>();
            }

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
        /// One index serves both ends because both sides of each pair are device IDs. A node
        /// matches when one of its device IDs is paired, in either direction, with a device ID that
        /// another node lists.
        /// </summary>
        private class CdpDirectLinkProviderByCdpDeviceId : ILinkProvider, ITopologyPhaseAction
        {
            private readonly string name;
            private readonly bool generateNewNodes;
	        private readonly INodeFactory nodeFactory;
            private readonly BidirectionalMap<CdpDeviceID, CdpDeviceID> deviceIdToDeviceId;
            private readonly MultiDictionary<CdpDeviceID, NID> nodesByDeviceId = new MultiDictionary<CdpDeviceID, NID>();

            public bool CanGenerateNodes
            {
                get { return generateNewNodes; }
            }

            public CdpDirectLinkProviderByCdpDeviceId(string name, bool generateNewNodes,
                INodeFactory nodeFactory,
	            BidirectionalMap<CdpDeviceID, CdpDeviceID> deviceIdToDeviceId)
			{
                this.name = name;
                this.generateNewNodes = generateNewNodes;
                this.nodeFactory = nodeFactory;
                this.deviceIdToDeviceId = deviceIdToDeviceId;
            }

            public void Actualize(INode nodeInfo)
            {
                ActualizeForId(nodeInfo, nodeInfo.Id);
            }

            private void ActualizeForId(INode nodeInfo, NID nodeId)
            {
                var deviceIds = nodeInfo.GetFeature<CdpDeviceIDList>();
                // Only device IDs are indexed here; other features of the node play no part in
                // this provider.
                nodesByDeviceId.AddRange(deviceIds.ToSequence(), Lambdas.Identity, Lambdas.Fixed<CdpDeviceID, NID>(nodeId));
            }

            public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
            {
                var deviceIdsOfNode = nodeInfo.GetFeature<CdpDeviceIDList>();

                var foundNodes = new HashSet<NID>();

                // The node's IDs are looked up as destinations and as sources, collecting the
                // device IDs at the other end of each pair. Example: with D1→D2 in the map, node A
                // listing D1 and node B listing D2 find each other, whichever one is asked about.
                var targetDevicesOfDevice = deviceIdToDeviceId.GetValuesForDestinationKeys(deviceIdsOfNode.ToSequence());
                var sourceDevicesOfDevice = deviceIdToDeviceId.GetValuesForSourceKeys(deviceIdsOfNode.ToSequence());

                foundNodes.UnionWith(nodesByDeviceId.GetDistinctValuesForSourceKeys(targetDevicesOfDevice));
                foundNodes.UnionWith(nodesByDeviceId.GetDistinctValuesForSourceKeys(sourceDevicesOfDevice));

                var foundLinks = foundNodes.Where(it => it != nodeInfo.Id)
                    .Select(it => new Layer2DirectLinkTo(nodeInfo.Id, it));

                return foundLinks;
            }

            /// <summary>
            /// Device IDs paired as targets of the node's own IDs are checked first, then those
            /// paired as sources. The first unindexed one becomes the only entry of a new node's
            /// device-ID list.
            /// </summary>
            public Maybe<INode> GetNewNode(INode nodeInfo)
            {
                if (!generateNewNodes) return Maybe.None<INode>();

                var deviceIds = nodeInfo.GetFeature<CdpDeviceIDList>();
                var knownDeviceIds = deviceIdToDeviceId.GetValuesForSourceKeys(deviceIds.ToSequence());

                var unknownDeviceId = knownDeviceIds.FirstOrDefault(it => nodesByDeviceId.DoesNotContainKey(it));
                if (unknownDeviceId != null)
                {
                    var newNode = nodeFactory.Create();
                    var newDeviceIdFeature = HashSetBasedFeature<CdpDeviceID>.FromItem<CdpDeviceIDList>(unknownDeviceId);
                    newNode.SetFeature(newDeviceIdFeature);
                    return Maybe.Some(newNode);
                }

                var knownNodeIds = deviceIdToDeviceId.GetValuesForDestinationKeys(deviceIds.ToSequence());
                var newUnknownDeviceId = knownNodeIds.FirstOrDefault(it => nodesByDeviceId.DoesNotContainKey(it));
                if (newUnknownDeviceId != null)
                {
                    var newNode = nodeFactory.Create();
                    var newDeviceIdFeature = HashSetBasedFeature<CdpDeviceID>.FromItem<CdpDeviceIDList>(newUnknownDeviceId);
                    newNode.SetFeature(newDeviceIdFeature);
                    return Maybe.Some(newNode);
                }

                return Maybe.None<INode>();
            }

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
        /// Pairs IP addresses with device IDs and indexes nodes by both. New nodes can also take a
        /// system description and name from the current node's CDP entries.
        /// </summary>
        private class CdpDirectLinkProviderByIpAddress : ILinkProvider, ITopologyPhaseAction
        {
            #region Properties

            private readonly string name;
            private readonly bool generateNewNodes;
            private readonly BidirectionalMap<IpAddress, CdpDeviceID> ipToDeviceId;
            private readonly MultiDictionary<CdpDeviceID, NID> nodesByDeviceId = new MultiDictionary<CdpDeviceID, NID>();
            private readonly MultiDictionary<IpAddress, NID> nodesByIp = new MultiDictionary<IpAddress, NID>();
            private readonly INodeFactory nodeFactory;

            public bool CanGenerateNodes
            {
                get { return generateNewNodes; }
            }

            #endregion

            #region Constructor

            public CdpDirectLinkProviderByIpAddress(string name, bool generateNewNodes, 
                INodeFactory nodeFactory, 
                BidirectionalMap<IpAddress, CdpDeviceID> ipToDeviceId)
            {
                this.name = name;
                this.generateNewNodes = generateNewNodes;
                this.ipToDeviceId = ipToDeviceId;
                this.nodeFactory = nodeFactory;
            }

            #endregion

            #region Interface members

            public void Actualize(INode nodeInfo)
            {
                ActualizeForId(nodeInfo, nodeInfo.Id);
            }

            /// <summary>
            /// The IP list is read through Value directly, so a node must carry an IpAddressList
            /// here; device IDs go through ToSequence as in the other providers.
            /// </summary>
            private void ActualizeForId(INode nodeInfo, NID nodeId)
            {
                Maybe<CdpDeviceIDList> deviceIds = nodeInfo.GetFeature<CdpDeviceIDList>();
                IpAddressList ipAddresses = nodeInfo.GetFeature<IpAddressList>().Value;
                nodesByDeviceId.AddRange(deviceIds.ToSequence(), Lambdas.Identity, Lambdas.Fixed<CdpDeviceID, NID>(nodeId));
                nodesByIp.AddRange(ipAddresses, Lambdas.Identity, Lambdas.Fixed<IpAddress, NID>(nodeId));
            }

            public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
            {
                var ips = nodeInfo.GetFeature<IpAddressList>().Value;
                var deviceIdsFeature = nodeInfo.GetFeature<CdpDeviceIDList>();

                var foundNodes = new HashSet<NID>();
                // The node's IPs give their paired device IDs, and nodes listing those device IDs
                // are neighbors.
                var cdpDeviceIdsOfNode = ipToDeviceId.GetValuesForSourceKeys(ips);
                foundNodes.UnionWith(nodesByDeviceId.GetDistinctValuesForSourceKeys(cdpDeviceIdsOfNode));

                // The node's device IDs, looked up as destinations, give paired IPs; nodes indexed
                // with those IPs are neighbors too.
                var neighborsOfNode = ipToDeviceId.GetValuesForDestinationKeys(deviceIdsFeature.ToSequence());
                foundNodes.UnionWith(nodesByIp.GetDistinctValuesForSourceKeys(neighborsOfNode));

                var foundLinks = foundNodes.Where(it => it != nodeInfo.Id)
                    .Select(it => new Layer2DirectLinkTo(nodeInfo.Id, it));

                return foundLinks;
            }

            /// <summary>
            /// Tries IPs paired with the node's device IDs first, then device IDs paired with its
            /// IPs. Each branch creates one node for the first unindexed value and fills in extra
            /// features from a matching CDP entry of the current node.
            /// </summary>
            public Maybe<INode> GetNewNode(INode nodeInfo)
            {
                if (!generateNewNodes) 
                    return Maybe.None<INode>();

                var deviceIds = nodeInfo.GetFeature<CdpDeviceIDList>();
                var ips = nodeInfo.GetFeature<IpAddressList>().Value;

                //Lets create a new node with IP
                var knownDeviceIds = ipToDeviceId.GetValuesForDestinationKeys(deviceIds.ToSequence());
                var unknownIP = knownDeviceIds.FirstOrDefault(it => nodesByIp.DoesNotContainKey(it));
                if (unknownIP != null)
                {
                    var newNode = nodeFactory.Create();
                    // The IP is added to the IpAddressList that the factory-made node already
                    // exposes, rather than set as a new feature.
                    newNode.GetFeature<IpAddressList>().Value.Add(unknownIP);

                    var cdpEntryItem = nodeInfo.GetFeature<CdpEntryItemList>();
                    // The first CDP entry whose address string parses to the unknown IP supplies
                    // extra data. Without an entry list, or without a match, the new node keeps
                    // only the IP.
                    var matchingCdpItem = !cdpEntryItem.IsNone
                        ? cdpEntryItem.Value.FirstOrDefault(i => unknownIP.Equals(IpAddress.TryCreate(i.IpAddress)))
                        : null;
                    if (matchingCdpItem != null)
                    {
                        // CacheVersion feeds SysDescription and the entry's DeviceId feeds
                        // Sysname, each only when it is non-empty.
                        if (!String.IsNullOrEmpty(matchingCdpItem.CacheVersion))
                        {
                            newNode.SetFeature(SysDescription.TryCreate(matchingCdpItem.CacheVersion));
                        }
                        if (!String.IsNullOrEmpty(matchingCdpItem.DeviceId))
                        {
                            newNode.SetFeature(Sysname.TryCreate(matchingCdpItem.DeviceId));
                        }
                    }
                    return Maybe.Some(newNode);
                }

                //Else there is a known IP but unknown deviceID - create a node with unknown deviceID new
                var knownIps = ipToDeviceId.GetValuesForSourceKeys(ips);
                var unknownDeviceId = knownIps.FirstOrDefault(it => nodesByDeviceId.DoesNotContainKey(it));
                if (unknownDeviceId != null)
                {
                    var newNode = nodeFactory.Create();
                    var newDeviceIdFeature = HashSetBasedFeature<CdpDeviceID>.FromItem<CdpDeviceIDList>(unknownDeviceId);
                    newNode.SetFeature(newDeviceIdFeature);

                    // Here the CDP entry is matched by device ID rather than by IP, and only its
                    // CacheVersion is copied.
                    var cdpEntryItem = nodeInfo.GetFeature<CdpEntryItemList>();
                    var matchingCdpItem = !cdpEntryItem.IsNone
                        ? cdpEntryItem.Value.FirstOrDefault(i => unknownDeviceId.Equals(CdpDeviceID.TryCreate(i.DeviceId)))
                        : null;
                    if (matchingCdpItem != null)
                    {
                        if (!String.IsNullOrEmpty(matchingCdpItem.CacheVersion))
                        {
                            newNode.SetFeature(SysDescription.TryCreate(matchingCdpItem.CacheVersion));
                        }
                    }
                    // In this branch Sysname always comes from the device ID's string form,
                    // whether or not a CDP entry matched.
                    newNode.SetFeature(Sysname.TryCreate(unknownDeviceId.ToString()));
                    return Maybe.Some(newNode);
                }

                return Maybe.None<INode>();
            }

            /// <summary>
            /// Both nodes' IPs and device IDs are indexed under the surviving node's id.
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

            #endregion
        }

        #endregion
    }
}
