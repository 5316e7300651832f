/*
 * Fills in a node's Sysname feature from a lookup built once from arbitrary items, keyed either by
 * IP address or by NodeID. Each factory method reads a key and a sysname from every item through
 * the given selector functions, builds the map, and wraps it in a private provider whose
 * AddFeatures is then called per node. The IP-keyed provider first adds to the node's
 * IpAddressList every address mapped to the node's own sysname. It then looks up sysnames for all
 * of the node's addresses. Each AddFeatures returns true only when the node was changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Logging;

using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;
using ValteMex.Orion.Topology.Framework.Common;

namespace ValteMex.Orion.Topology.Framework.Actions.FeatureProviders
{
    public static class SysNameFeatureProvider
    {
        public static IFeatureProvider CreateByIpAddress<T>(IEnumerable<T> items, Func<T, IpAddress> addressGetFunc, Func<T, Sysname> sysnameGetFunc)
        {
            // A bidirectional map lets AddFeatures look up addresses by sysname as well as
            // sysnames by address.
            var map = new BidirectionalMap<IpAddress, Sysname>();
            foreach (var item in items)
            {
                var ip = addressGetFunc(item);
                var neighborSysname = sysnameGetFunc(item);

                // The pair goes through a null-checking add, so items lacking an address or a
                // sysname are expected not to enter the map.
                map.AddSrcToDestWithNullCheck(ip, neighborSysname);
            }

            return new SysNameFeatureProviderByIp(map);
        }

        static Log log = new Log();

        public static IFeatureProvider CreateByNodeID<T>(IEnumerable<T> items, Func<T, NodeID> nodeIDGetFunc, Func<T, Sysname> sysnameGetFunc)
        {
            Dictionary<NodeID, Sysname> map = new Dictionary<NodeID, Sysname>();
            foreach (var item in items) {
                var nodeID = nodeIDGetFunc(item);
                var sysname = sysnameGetFunc(item);

                // Items without a NodeID or without a sysname are skipped entirely.
                if(nodeID.IsNull() || sysname.IsNull()) continue;

                // The first sysname seen for a NodeID wins. For example, items (N1, A) then (N1,
                // B) leave N1 mapped to A, and a warning names B as rejected.
                if (map.ContainsKey(nodeID))
                {
                    log.WarnFormat("NodeID {0} is already mapped to SysName {1}, cannot accept {2}.", nodeID, map[nodeID], sysname);
                    continue;
                }
                map.Add(nodeID,sysname);
            }

            return new SysNameFeatureProviderByNodeID(map);
        }

        private class SysNameFeatureProviderByIp : IFeatureProvider
        {
            private readonly BidirectionalMap<IpAddress, Sysname> ipToSysname;

            public SysNameFeatureProviderByIp(BidirectionalMap<IpAddress, Sysname> ipToSysname)
            {
                this.ipToSysname = ipToSysname;
            }

            /// <summary>
            /// node must have IpAddressList
            /// </summary>
            /// <param name="node"></param>
            public bool AddFeatures(INode node)
            {
                var thisSysname = node.GetFeature<Sysname>(NodeFeatures.Sysname);

                var changed = false;

                // This is a reverse lookup for addresses whose sysname equals this node's sysname.
                // A node with no sysname passes the default value instead.
                var neighors = ipToSysname.GetValuesForDestinationWithNullCheck(thisSysname.GetValueOrDefault());
                var ipList = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
                // changed becomes true only if AddRange reports that the list grew.
                changed |= ipList.AddRange(neighors);

                // We assume configured management address of the node
                var ips = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
                // The list read here already includes the addresses added above, so their sysnames
                // also count toward names.
                var names = ipToSysname.GetDistinctValuesForSourceKeys(ips);
                if(names.Count > 1) {
                    log.WarnFormat("Found more than one Sysname for node {0}.", node.Id);
                    if(log.IsInfoEnabled) {
                        foreach(var name in names) {
                            log.Info(name.ToString());
                        }
                    }
                }

                // When several distinct names are found, only the first is applied.
                // SetFeatureIfMissing leaves an existing sysname untouched.
                var sysname = names.FirstOrDefault();
                if(sysname.IsNotNull()) {
                    changed |= node.SetFeatureIfMissing(sysname);
                }

                return changed;
            }
        }
        private class SysNameFeatureProviderByNodeID : IFeatureProvider
        {
            private readonly Dictionary<NodeID, Sysname> idToSysname;

            public SysNameFeatureProviderByNodeID(Dictionary<NodeID, Sysname> idToSysname)
            {
                this.idToSysname = idToSysname;
            }

            /// <summary>
            /// node must have NodeID
            /// </summary>
            /// <param name="node"></param>
            public bool AddFeatures(INode node)
            {
                var thisNodeId = node.GetFeature<NodeID>(NodeFeatures.NodeID);

                var changed = false;

                // A node without a NodeID is left as is and reports no change.
                if(thisNodeId.HasValue) {
                    var sysname = idToSysname.GetValueOrNull(thisNodeId.Value);
                    if(sysname.IsNotNull()) {
                        changed |= node.SetFeatureIfMissing(sysname);
                    }
                }

                return changed;
            }
        }
    }
}
