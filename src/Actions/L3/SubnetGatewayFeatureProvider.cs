/*
 * Collects the target subnets of a node's local route-table entries into the node's SubnetGateway
 * feature. AddFeatures reads the route-table feature and keeps only local entries. It extends the
 * existing SubnetGateway feature, or a new empty one, and writes it back only when AddRange
 * returns true, which is also its result.
 */
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.L3
{
    /// <summary>
    /// Calculates subnet-gateway information and populates the properties of a node. 
    /// </summary>
    public sealed class SubnetGatewayFeatureProvider : IFeatureProvider
    {
        #region Public API
        /// <summary>
        /// Returns a new instance of <see cref="SubnetGatewayFeatureProvider"/>
        /// </summary>    
        public static IFeatureProvider CreateFromRouteTableEntryList()
        {
            return new SubnetGatewayFeatureProvider();
        }
        #endregion

        private SubnetGatewayFeatureProvider()
        { 
        }
        #region IFeatureProvider Members
        public bool AddFeatures(INode node)
        {
            Maybe<RouteTableEntryList> routeTableEntries = node.GetFeature<RouteTableEntryList>(NodeFeatures.RouteTable);
            // A route table that is absent or has no entries leaves the node untouched and returns
            // false.
            if (routeTableEntries.IsNone || routeTableEntries.Value.IsEmpty())
            {
                return false;
            }
            // The query is deferred, so it is enumerated once by IsEmpty below and again inside
            // AddRange.
            IEnumerable<Subnet> subnetsFromRouteTable = from it in routeTableEntries.Value
                                       where it.IsLocal
                                       select it.TargetSubnet;
            // A table holding only non-local routes yields no subnets, so the node is left
            // unchanged.
            if (subnetsFromRouteTable.IsEmpty())
            {
                return false;
            }
            // An existing gateway feature is extended rather than replaced; a new one is made only
            // when the node has none.
            Maybe<SubnetGateway> subnetGateway = 
                node.GetFeature<SubnetGateway>(NodeFeatures.SubnetGateway).MakeIfNone(()=>new SubnetGateway());
            
            bool added = subnetGateway.Value.AddRange(subnetsFromRouteTable);

            // The feature is stored back only when AddRange returns true, and the return value
            // tells the caller whether the node was updated.
            if (added)
            {
                node.SetFeature(subnetGateway.Value);
                return true;
            }
            return false;
        }
        #endregion
    }
}
