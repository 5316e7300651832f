/*
 * Builds, from a set of items, a table that maps a key (a node id or an IP address) to the route
 * table entries of those items, and wraps it in a feature provider. The provider then looks up
 * each node it is given by its NodeID or by each of its IP addresses. It merges the matching
 * entries into the node's RouteTable feature, creating an empty list when the node has none. The
 * feature is written back only when AddRange reports that something was added, and that result is
 * returned to the caller.
 */
using System;
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.L3
{
    public static class RouteTableEntryListFeatureProvider
    {
        private class FeatureProviderByNodeID : IFeatureProvider
        {
            private readonly MultiDictionary<NodeID, RouteTableEntry> nodeIdToEntry;


            public FeatureProviderByNodeID( MultiDictionary<NodeID, RouteTableEntry> nodeIdToEntry )
            {
                this.nodeIdToEntry = nodeIdToEntry;
            }


            public bool AddFeatures( INode node )
            {
                var newNodeId = node.GetFeature<NodeID>( NodeFeatures.NodeID );
                // A node without a NodeID feature cannot be looked up, so it is left unchanged and
                // reports false.
                if ( newNodeId.IsNone )
                    return false;

                var routeTableEntryList = node.GetFeature<RouteTableEntryList>( NodeFeatures.RouteTable );
                routeTableEntryList = routeTableEntryList.MakeIfNone( () => new RouteTableEntryList() );

                bool addedSomething = false;
                var possiblyConnectedNodes = nodeIdToEntry.GetValuesForKey( newNodeId.Value );

                // The AddRange result decides whether the node is updated; a node whose id has no
                // entries gets no RouteTable feature if it had none before.
                addedSomething |= routeTableEntryList.Value.AddRange( possiblyConnectedNodes );


                if ( addedSomething )
                    node.SetFeature( routeTableEntryList.Value );


                return addedSomething;
            }
        }


        private class FeatureProviderByIp : IFeatureProvider
        {
            private readonly MultiDictionary<IpAddress, RouteTableEntry> ipToEntry;


            public FeatureProviderByIp( MultiDictionary<IpAddress, RouteTableEntry> ipToEntry )
            {
                this.ipToEntry = ipToEntry;
            }


            public bool AddFeatures( INode node )
            {
                // The IP list is read without a presence check, unlike the NodeID provider, so
                // nodes given to this provider are expected to carry one.
                var ips = node.GetFeature<IpAddressList>( NodeFeatures.IpAddressList ).Value;

                var routeTableEntryList = node.GetFeature<RouteTableEntryList>( NodeFeatures.RouteTable );
                routeTableEntryList = routeTableEntryList.MakeIfNone( () => new RouteTableEntryList() );

                bool addedSomething = false;

                // Entries for all of the node's addresses go into one list; with two addresses
                // where only the first matches, addedSomething still ends true.
                foreach ( var ip in ips )
                {
                    var possiblyConnectedNodes = ipToEntry.GetValuesForKey( ip );

                    if ( possiblyConnectedNodes.AnyItems() )
                    {
                        addedSomething |= routeTableEntryList.Value.AddRange( possiblyConnectedNodes );
                    }
                }


                if ( addedSomething )
                    node.SetFeature( routeTableEntryList.Value );

                return addedSomething;
            }
        }


        /// <summary>
        /// Each item is indexed under its single NodeID, and items that share an id pool their
        /// entries under that key.
        /// </summary>
        public static IFeatureProvider CreateByNodeIdFeature<T>( IEnumerable<T> items, Func<T, NodeID> addressGetFunc ,Func<T,RouteTableEntryList> routeFeature)
        {
            var addressToEntry = new MultiDictionary<NodeID, RouteTableEntry>();

            foreach ( var item in items )
            {
                var address = addressGetFunc( item );
                var feature = routeFeature( item );
                // The key selector ignores the entry and returns the item's address, so every
                // entry of the item's list is filed under that one key.
                addressToEntry.AddRange( feature, it => address, it => it );
            }

            return new FeatureProviderByNodeID( addressToEntry );
        }


        /// <summary>
        /// Same indexing as the NodeID variant, but keyed by one IP address per item, to be matched
        /// against any address a node lists.
        /// </summary>
        public static IFeatureProvider CreateByIpAddressFeature<T>( IEnumerable<T> items, Func<T, IpAddress> addressGetFunc,Func<T,RouteTableEntryList> routeFeature )
        {
            var addressToEntry = new MultiDictionary<IpAddress, RouteTableEntry>();

            foreach ( var item in items )
            {
                var address = addressGetFunc( item );
                var feature = routeFeature( item );
                addressToEntry.AddRange( feature, it => address, it => it );
            }

            return new FeatureProviderByIp( addressToEntry );
        }
    }
}
