/*
 * Builds providers that merge interface name and index pairs into a node's InterfaceIndexMap
 * feature, keyed either by the node's IP addresses or by its NodeID. Each factory walks the source
 * items once, pairs name and index into a FeatureItem and files it under its key in a
 * MultiDictionary. A pair with a missing name or index comes out as null and is handed to
 * AddWithNullCheck. At lookup time a provider gathers the pairs for the node and adds them to its
 * index map. The map is written back and true returned only when something was added.
 */
using System;
using System.Collections.Generic;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.FeatureProviders
{
    public static class InterfaceIndexMapFeatureProvider
    {
        /// <summary>
        /// Pair of interface name and index with equality and hashing over both parts, so identical
        /// pairs collapse into one in sets.
        /// </summary>
        private sealed class FeatureItem: IEquatable<FeatureItem>
        {
            public readonly IfName IfName;
            public readonly IfIndex IfIndex;

            /// <summary>
            /// Returns null rather than throwing when either part is missing, so factories can pass
            /// the result straight to AddWithNullCheck.
            /// </summary>
            public static FeatureItem Create(IfName ifName, IfIndex ifIndex)
            {
                if (ifName == null || ifIndex == null )
                {
                    return null;
                }
                return new FeatureItem(ifName, ifIndex);
            }

            private FeatureItem(IfName ifName, IfIndex ifIndex)
            {
                this.IfName = ifName;
                IfIndex = ifIndex;
            }


            public bool Equals(FeatureItem other)
            {
                if ( other == null )
                {
                    return false;
                }
                return IfName.IsEqual(other.IfName) && IfIndex.IsEqual(other.IfIndex);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as FeatureItem);
            }

            public override int GetHashCode()
            {
                // The index hash is shifted 16 bits before the XOR so equal hashes do not cancel:
                // both parts hashing to 5 give 5 ^ 327680 = 327685 rather than 0.
                return  IfName.GetHashCode() ^ (IfIndex.GetHashCode()<<16);
            }
        }


        private sealed class InterfaceIndexMapByIpAddress : IFeatureProvider
        {
            private readonly MultiDictionary<IpAddress, FeatureItem> ipToFeature;

            /// <summary>
            /// Selectors that AddRange uses to take the index and the name out of each pair;
            /// static, so they are created once per type.
            /// </summary>
            private static readonly Func<FeatureItem, IfIndex> transformIfIndex = it => it.IfIndex;
            private static readonly Func<FeatureItem, IfName> transformIfName = it => it.IfName;

            public InterfaceIndexMapByIpAddress(MultiDictionary<IpAddress, FeatureItem> ipToFeature)
            {
                this.ipToFeature = ipToFeature;
            }

            public bool AddFeatures(INode node)
            {
                IpAddressList ipAddressList = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;

                // Pairs found under all of the node's addresses are merged into a single distinct
                // set.
                IReadOnlySet<FeatureItem> features = ipToFeature.GetDistinctValuesForSourceKeys(ipAddressList);

                // Nothing matched, so the node's index map is neither read nor rewritten.
                if (features.Count == 0)
                {
                    return false;
                }

                var indexMap = Maybe.MakeIfNone(node.GetFeature<InterfaceIndexMap>(NodeFeatures.InterfaceIndexMap));

                // AddRange reports whether the map gained entries; the map goes back to the node
                // through SetFeature only in that case.
                bool changed = indexMap.Value.AddRange(features, transformIfIndex, transformIfName);

                if (changed)
                {
                    node.SetFeature(indexMap.Value);
                }

                return changed;
            }
        }

        private sealed class InterfaceIndexMapByNodeID : IFeatureProvider
        {
            private readonly MultiDictionary<NodeID, FeatureItem> idToFeature;
            /// <summary>
            /// Same selectors as the IP-keyed provider.
            /// </summary>
            private static readonly Func<FeatureItem, IfIndex> transformIfIndex = it => it.IfIndex;
            private static readonly Func<FeatureItem, IfName> transformIfName = it => it.IfName;

            public InterfaceIndexMapByNodeID(MultiDictionary<NodeID, FeatureItem> idToFeature)
            {
                this.idToFeature = idToFeature;
            }

            public bool AddFeatures(INode node)
            {
                Maybe<NodeID> nodeId = node.GetFeature<NodeID>(NodeFeatures.NodeID);
                // A node without a NodeID cannot be matched against the ID-keyed map.
                if ( nodeId.IsNone)
                {
                    return false;
                }

                IReadOnlySet<FeatureItem> items = idToFeature.GetValuesForKey(nodeId.Value);

                if (items.Count == 0)
                {
                    return false;
                }

                // Same merge-and-write-back pattern as the IP-keyed provider.
                var indexMap = Maybe.MakeIfNone(node.GetFeature<InterfaceIndexMap>(NodeFeatures.InterfaceIndexMap));

                bool changed = indexMap.Value.AddRange(items, transformIfIndex, transformIfName);

                if (changed)
                {
                    node.SetFeature(indexMap.Value);
                }

                return changed;
            }
        }
           

        public static IFeatureProvider CreateByIpAddress<T>(
            IEnumerable<T> items,
            Func<T, IpAddress> getIpFunc,
            Func<T, IfName> getIfNameFunc, Func<T, IfIndex> getIfIndexFunc)
        {
            var ipToFeatures = new MultiDictionary<IpAddress, FeatureItem>();

            foreach (T arpItem in items)
            {
                IpAddress ip = getIpFunc(arpItem);
                IfName ifName = getIfNameFunc(arpItem);
                IfIndex ifIndex = getIfIndexFunc(arpItem);

                // A null item here, from a missing name or index, is passed on to AddWithNullCheck
                // together with a possibly null IP.
                var featureItem = FeatureItem.Create(ifName, ifIndex);
                ipToFeatures.AddWithNullCheck(ip, featureItem);
            }
            return new InterfaceIndexMapByIpAddress(ipToFeatures);
        }

        public static IFeatureProvider CreateByNodeId<T>(
            IEnumerable<T> items,
            Func<T, NodeID> getNodeIdFunc,
            Func<T, IfName> getIfNameFunc, Func<T, IfIndex> getIfIndexFunc)
        {
            var idToFeatures = new MultiDictionary<NodeID, FeatureItem>();

            foreach (T item in items)
            {
                NodeID id = getNodeIdFunc(item);
                IfName ifName = getIfNameFunc(item);
                IfIndex ifIndex = getIfIndexFunc(item);

                // As in CreateByIpAddress, a missing name or index gives a null item.
                var featureItem = FeatureItem.Create(ifName, ifIndex);

                idToFeatures.AddWithNullCheck(id, featureItem);
            }
            return new InterfaceIndexMapByNodeID(idToFeatures);
        }
    }
}
