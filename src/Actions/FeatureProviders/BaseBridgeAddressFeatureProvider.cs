/*
 * Builds feature providers that fill in a node's BaseBridgeAddress and its MAC and IP address
 * lists from a prepared list of items. Each factory method runs every item through the supplied
 * selector functions into a bidirectional map, keyed by IP address or by NodeID, and wraps the map
 * in a private provider. AddFeatures looks up the node's keys in the map, sets the first address
 * found if the node has none, and adds all found addresses in MAC form to the node's
 * MacAddressList. The IP-based provider also maps addresses back to extra IP addresses for the
 * node.
 */
using ValteMex.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.FeatureProviders
{
    public static class BaseBridgeAddressFeatureProvider
    {
        public static IFeatureProvider CreateByIp<T>(
            IEnumerable<T> items,
            Func<T, IpAddress> getIpFunc,
            Func<T, BaseBridgeAddress> getAddressFunc)
        {
            // Each item adds one IP-to-address pair through AddSrcToDestWithNullCheck.
            var mapping = new BidirectionalMap<IpAddress, BaseBridgeAddress>();

            foreach (var item in items)
            {
                IpAddress ip = getIpFunc.Invoke(item);
                BaseBridgeAddress address = getAddressFunc.Invoke(item);
                mapping.AddSrcToDestWithNullCheck(ip, address);
            }
            return new BaseBridgeAddressByIp(mapping);
        }

        public static IFeatureProvider CreateByNodeID<T>(
            IEnumerable<T> items,
            Func<T, NodeID> getIdFunc,
            Func<T, BaseBridgeAddress> getAddressFunc)
        {
            var mapping = new BidirectionalMap<NodeID, BaseBridgeAddress>();

            foreach (var item in items)
            {
                NodeID id = getIdFunc.Invoke(item);
                BaseBridgeAddress address = getAddressFunc.Invoke(item);
                mapping.AddSrcToDestWithNullCheck(id, address);
            }

            return new BaseBridgeAddressByNodeID(mapping);
        }

        #region Static

        private static Log log = new Log();

        #endregion

        private sealed class BaseBridgeAddressByIp : IFeatureProvider
        {
            private readonly BidirectionalMap<IpAddress, BaseBridgeAddress> ipToAddress;
            public BaseBridgeAddressByIp(BidirectionalMap<IpAddress, BaseBridgeAddress> ipToAddress)
            {
                this.ipToAddress = ipToAddress;
            }

            #region IFeatureProvider Members           
            public bool AddFeatures(INode node)
            {                
                // Combines the result of every step with OR, so the method returns true if any
                // step changed the node.
                bool featureAdded = false;

                IpAddressList ipAddresses = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;

                // All of the node's IPs are looked up together; two IPs that lead to different
                // addresses give a set of two and a warning.
                IReadOnlySet<BaseBridgeAddress> baseBridgeAddresses = ipToAddress.GetDistinctValuesForSourceKeys(ipAddresses);
                
                if (baseBridgeAddresses.Count > 1)
                {
                    log.WarnFormat("More than one BaseBridgeAddress found for node {0} via IP addresses.", node.Id);
                }

                // With several addresses, only the first becomes the node's own, but all of them
                // still go into the MAC list below.
                BaseBridgeAddress baseBridgeAddress = baseBridgeAddresses.FirstOrDefault();
                featureAdded |= node.SetFeatureIfMissing(baseBridgeAddress);

                MacAddressList nodeMacAddressList = node.GetFeature<MacAddressList>(NodeFeatures.MacAddressList).Value;
                featureAdded |= nodeMacAddressList.AddRange(baseBridgeAddresses.Select(it => it.ToMAC()));
                
                // Reads the MAC list again after the additions, so addresses added just above are
                // also mapped back to IP addresses.
                var macAddressesOwnedByNode = node.GetFeature<MacAddressList>(NodeFeatures.MacAddressList).Value.Select(it =>
                    BaseBridgeAddress.Create(it));

                Maybe<BaseBridgeAddress> nodeBaseBridgeAddress = node.GetFeature<BaseBridgeAddress>(NodeFeatures.BaseBridgeAddress);
                
                var newIpAddresses = ipToAddress.GetValuesForDestinationKeys(macAddressesOwnedByNode);

                featureAdded |= ipAddresses.AddRange(newIpAddresses);

                // Also adds the IPs paired with the node's own BaseBridgeAddress, whether it was
                // set above or already existed.
                featureAdded |= ipAddresses.AddRange(ipToAddress.GetValuesForDestination(nodeBaseBridgeAddress));

                return featureAdded;
            }
            #endregion
        }

        private sealed class BaseBridgeAddressByNodeID : IFeatureProvider
        {
            private readonly BidirectionalMap<NodeID, BaseBridgeAddress> idToAddress;
            public BaseBridgeAddressByNodeID(BidirectionalMap<NodeID, BaseBridgeAddress> idToAddress)
            {
                this.idToAddress = idToAddress;
            }

            #region IFeatureProvider Members

            /// <summary>
            /// Unlike the IP-based provider, this one only fills in the address and the MAC list
            /// and adds no IP addresses.
            /// </summary>
            public bool AddFeatures(INode node)
            {
                bool featureAdded = false;

                Maybe<NodeID> nodeId = node.GetFeature<NodeID>(NodeFeatures.NodeID);
                IReadOnlySet<BaseBridgeAddress> baseBridgeAddresses = idToAddress.GetValuesForSource(nodeId);

                if (baseBridgeAddresses.Count > 1)
                {
                    log.WarnFormat("More than one BaseBridgeAddress found for node {0} via NodeID {1}.", node.Id, nodeId);
                }

                featureAdded |= node.SetFeatureIfMissing(baseBridgeAddresses.FirstOrNone());

                Maybe<MacAddressList> macAddressList = node.GetFeature<MacAddressList>(NodeFeatures.MacAddressList);

                featureAdded |= macAddressList.Value.AddRange(baseBridgeAddresses.Select(it => it.ToMAC()));

                return featureAdded;
            }

            #endregion
        }
    }
}
