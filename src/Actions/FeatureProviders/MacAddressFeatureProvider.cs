/*
 * Builds a provider that adds MAC addresses to a node's MacAddressList by NodeID. The factory
 * groups the items' MACs per ID in a MultiDictionary, and AddFeatures adds the group stored for
 * the node's ID, returning whether the list grew.
 */
using System;
using System.Collections.Generic;

using ValteMex.Logging;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.FeatureProviders
{
    public static class MacAddressFeatureProvider
    {
        private static readonly Log log = new Log();

        #region Private classes

        private sealed class MacAddressByNodeId: IFeatureProvider
        {
            /// <summary>
            /// Built once by CreateByNodeId and only read afterwards.
            /// </summary>
            private readonly MultiDictionary<NodeID, MacAddress> nodeToMac;

            public MacAddressByNodeId(MultiDictionary<NodeID, MacAddress> nodeToMac)
            {
                this.nodeToMac = nodeToMac;
            }

            public bool AddFeatures(INode node)
            {
                bool changed = false;
                var nodeId = node.GetFeature<NodeID>(NodeFeatures.NodeID);
                MacAddressList macList = node.GetFeature<MacAddressList>(NodeFeatures.MacAddressList).Value;

                // A node without a NodeID is left alone and reports no change.
                if (nodeId.HasValue)
                {
                    IReadOnlySet<MacAddress> macsToAdd = nodeToMac.GetValuesForKey(nodeId.Value);
                    // Adds the MACs stored for the node's ID, and AddRange's result becomes the
                    // change flag.
                    changed |= macList.AddRange(macsToAdd);
                }

                return changed;
            }
        }

        #endregion

        public static IFeatureProvider CreateByNodeId<T>(
            IEnumerable<T> items,
            Func<T, NodeID> getNodeIdFunc,
            Func<T, MacAddress> getMacFunc)
        {
            var nodeToMac = new MultiDictionary<NodeID, MacAddress>();

            foreach (T item in items)
            {
                NodeID id = getNodeIdFunc(item);
                MacAddress mac = getMacFunc(item);

                // Items with a null ID or MAC go through AddWithNullCheck, and MACs from several
                // items with the same ID collect under that key.
                nodeToMac.AddWithNullCheck(id, mac);
            }

            return new MacAddressByNodeId(nodeToMac);
        }
    }
}
