/*
 * Attaches InterfaceAddress entries to a node's InterfaceAddressList, using a lookup keyed by
 * NodeID or by IP address. Each factory flattens the items into a MultiDictionary, filing every
 * interface address of an item under that item's key. The matching private provider reads the
 * node's key or keys and merges all entries found into the node's existing list. If the node has
 * no list, it merges into a new empty one. The feature is written back to the node only when the
 * merge changed the list.
 */
using System;
using System.Collections.Generic;
using ValteMex.Logging; 

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;

namespace ValteMex.Orion.Topology.Framework.Actions.L3
{
    public sealed class InterfaceAddressListFeatureProvider
    {
        public static IFeatureProvider CreateByNodeIdFeature<T>(IEnumerable<T> items, Func<T, NodeID> addressGetFunc, Func<T, InterfaceAddressList> interfaceAddresses)
        {
            var result = new MultiDictionary<NodeID, InterfaceAddress>();
            foreach (var item in items)
            {
                var nodeId = addressGetFunc(item);
                var ipAddresses = interfaceAddresses(item);
                // The key selector ignores its argument and returns this item's nodeId, so every
                // address in the list is filed under that one NodeID. The value selector keeps the
                // address itself.
                result.AddRange(ipAddresses, it => nodeId, it => it);
            }

            return new FeatureProviderByNodeID(result);
        }

        public static IFeatureProvider CreateByIpAddressFeature<T>(IEnumerable<T> items, Func<T, IpAddress> addressGetFunc, Func<T, InterfaceAddressList> interfaceAddresses)
        {
            // Several items that report the same IP address add their entries under one key.
            var result = new MultiDictionary<IpAddress, InterfaceAddress>();
            foreach (var item in items)
            {
                var ip = addressGetFunc(item);
                var ipAddresses = interfaceAddresses(item);
                result.AddRange(ipAddresses, it => ip, it => it);
            }

            return new FeatureProviderByIp(result);
        }
        private class FeatureProviderByNodeID : IFeatureProvider
        {
            private readonly MultiDictionary<NodeID, InterfaceAddress> nodeIdToEntry;

            public FeatureProviderByNodeID(MultiDictionary<NodeID, InterfaceAddress> nodeIdToEntry)
            {
                this.nodeIdToEntry = nodeIdToEntry;
            }

            /// <summary>
            /// node must have InterfaceAddressList
            /// </summary>
            /// <param name="node"></param>
            public bool AddFeatures(INode node)
            {
                // find relevant mapping entries to add
                var nodeId = node.GetFeature<NodeID>(NodeFeatures.NodeID);
                // Without a NodeID there is no key to look up, so the node reports no change.
                if (nodeId.IsNone)
                {
                    return false;
                }

                var featureValue = node.GetFeature<InterfaceAddressList>(NodeFeatures.InterfaceAddressList);
                // A new empty list is used when the node has none. It only reaches the node
                // through SetFeature below.
                featureValue = featureValue.MakeIfNone(() => new InterfaceAddressList());

                bool changed = false;
                var entries = nodeIdToEntry.GetValuesForKey(nodeId.Value);
                changed |= featureValue.Value.AddRange(entries);

                // A list created above that stayed empty is never stored, so a node without
                // matches keeps having no InterfaceAddressList.
                if (changed)
                {
                    node.SetFeature<InterfaceAddressList>(featureValue.Value);
                }

                return changed;
            }
        }
        private class FeatureProviderByIp : IFeatureProvider
        {
            private readonly MultiDictionary<IpAddress, InterfaceAddress> ipToEntry;

            public FeatureProviderByIp(MultiDictionary<IpAddress, InterfaceAddress> ipToEntry)
            {
                this.ipToEntry = ipToEntry;
            }

            /// <summary>
            /// node must have IpAddressList
            /// </summary>
            /// <param name="node"></param>
            public bool AddFeatures(INode node)
            {
                // Value is read directly, so the node is expected to already hold an
                // IpAddressList.
                var ipList = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;

                var featureValue = node.GetFeature<InterfaceAddressList>(NodeFeatures.InterfaceAddressList);
                featureValue = featureValue.MakeIfNone(() => new InterfaceAddressList());

                // find relevant mapping entries to add
                bool changed = false;
                // Entries for all of the node's addresses are merged into the same list. changed
                // stays true once any address contributed new entries.
                foreach (var address in ipList) {
                    var entries = ipToEntry.GetValuesForKey(address);
                    changed |= featureValue.Value.AddRange(entries);
                }
                if (changed)
                {
                    node.SetFeature<InterfaceAddressList>(featureValue.Value);
                }

                return changed;
            }
        }
    }
}
