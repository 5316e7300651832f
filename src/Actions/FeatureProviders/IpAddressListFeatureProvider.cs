/*
 * Builds providers that extend a node's IpAddressList, and for the MAC variant its MacAddressList,
 * from source items. CreateByMac fills a BidirectionalMap from IP to MAC, so lookups can run
 * either way. Its provider adds IPs for the node's known MACs and MACs for its known IPs, as its
 * two flags allow. CreateByNodeId fills a MultiDictionary from NodeID to IP, and its provider adds
 * the IPs stored for the node's ID. Each AddFeatures returns whether any AddRange call reported an
 * addition.
 */
using System;
using System.Collections.Generic;

using ValteMex.Logging;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.FeatureProviders
{
    public static class IpAddressListFeatureProvider
    {
        private static readonly Log log = new Log();

        #region Private classes

        private sealed class IpAddressListByMac: IFeatureProvider
        {
            /// <summary>
            /// Set at construction; they choose which lookup directions AddFeatures runs.
            /// </summary>
            private bool allowIpToMac;
            private bool allowMacToIp;

            private readonly BidirectionalMap<IpAddress, MacAddress> ipToMac;

            public IpAddressListByMac(
                BidirectionalMap<IpAddress, MacAddress> ipToMac,
                bool allowIpToMac, bool allowMacToIp)
            {
                this.allowIpToMac = allowIpToMac;
                this.allowMacToIp = allowMacToIp;

                this.ipToMac = ipToMac;
            }

            public bool AddFeatures(INode node)
            {
                bool changed = false;

                IpAddressList ipAddressList = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
                MacAddressList macList = node.GetFeature<MacAddressList>(NodeFeatures.MacAddressList).Value;

                // Order matters: when both flags are set, the IP-to-MAC step is given the same
                // ipAddressList that this step may just have extended.
                if (allowMacToIp)
                {
                    IEnumerable<IpAddress> ipsToAdd = ipToMac.GetValuesForDestinationKeys(macList);
                    // The compound OR keeps changed true once any step has added something.
                    changed |= ipAddressList.AddRange(ipsToAdd);
                }

                if (allowIpToMac)
                {
                    IEnumerable<MacAddress> macsToAdd = ipToMac.GetValuesForSourceKeys(ipAddressList);
                    changed |= macList.AddRange(macsToAdd);
                }

                return changed;
            }
        }

        private sealed class IpAddressListByNodeID : IFeatureProvider
        {
            private readonly MultiDictionary<NodeID, IpAddress> idToIpAddress;

            public IpAddressListByNodeID(MultiDictionary<NodeID, IpAddress> idToIpAddress)
            {
                this.idToIpAddress = idToIpAddress;
            }

            public bool AddFeatures(INode node)
            {
                var nodeId = node.GetFeature<NodeID>(NodeFeatures.NodeID);
                // Without a NodeID there is no key to look up, so no change is reported.
                if ( nodeId.IsNone)
                {
                    return false;
                }

                IReadOnlySet<IpAddress> values = idToIpAddress.GetValuesForKey(nodeId.Value);
                IpAddressList ipAddressList = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
                // The result of AddRange is returned as the node's change flag.
                return ipAddressList.AddRange(values);
            }
        }

        #endregion

        /// <summary>
        ///  Each item maps IP to MAC
        /// </summary>
        public static IFeatureProvider CreateByMac<T>(
            IEnumerable<T> items,
            Func<T, MacAddress> getMacFunc,
            Func<T, IpAddress> getIpFunc,
            bool allowIpToMac, bool allowMacToIp)
        {
            var ipToMac = new BidirectionalMap<IpAddress, MacAddress>();

            foreach (T arpItem in items)
            {
                IpAddress ip = getIpFunc(arpItem);
                MacAddress mac = getMacFunc(arpItem);

                // Items whose IP or MAC is null go through AddWithNullCheck instead of a plain
                // add.
                ipToMac.AddSrcToDestWithNullCheck(ip, mac);
            }
            return new IpAddressListByMac(ipToMac, allowIpToMac, allowMacToIp);
        }

        public static IFeatureProvider CreateByNodeId<T>(
            IEnumerable<T> items,
            Func<T, NodeID> getNodeIdFunc,
            Func<T, IpAddress> getIpFunc)
        {
            var idToIpAddress = new MultiDictionary<NodeID, IpAddress>();

            foreach (T arpItem in items)
            {
                NodeID id = getNodeIdFunc(arpItem);
                IpAddress ip = getIpFunc(arpItem);

                // Several items may share an ID, and their IPs collect under that one key.
                idToIpAddress.AddWithNullCheck(id, ip);
            }
            return new IpAddressListByNodeID(idToIpAddress);
        }
    }
}
