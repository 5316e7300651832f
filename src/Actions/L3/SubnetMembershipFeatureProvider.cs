/*
 * Turns each interface address recorded on a node into its subnet and merges those subnets into
 * the node's SubnetMembership feature. AddFeatures reads the interface-address feature and takes
 * the existing membership feature or a new empty one. It adds the derived subnets and stores the
 * feature back on the node only when AddRange returns true, which is also the method's result.
 */
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.L3
{
    /// <summary>
    /// Calculates subnet-membership information and populates the properties of a node. 
    /// </summary>
    public sealed class SubnetMembershipFeatureProvider : IFeatureProvider
    {
        #region Public API
        /// <summary>
        /// Returns a new instance of <see cref="SubnetMembershipFeatureProvider"/>
        /// </summary>    
        public static IFeatureProvider CreateFromInterfaceAddressList()
        {
            return new SubnetMembershipFeatureProvider();
        }
        #endregion

        private SubnetMembershipFeatureProvider()
        { 
        }
        #region IFeatureProvider Members
        public bool AddFeatures(INode node)
        {
            Maybe<InterfaceAddressList> interfaceAddressesOfNode = node.GetFeature<InterfaceAddressList>(NodeFeatures.InterfaceAddressList);
            // With no address list, or an empty one, there are no subnets to derive, so the node
            // is left as is and false is returned.
            if (interfaceAddressesOfNode.IsNone || interfaceAddressesOfNode.Value.IsEmpty())
            {
                return false;
            }
            // An existing membership is extended rather than replaced; a new one is made only when
            // the node has none.
            Maybe<SubnetMembership> subnetMembership = 
                node.GetFeature<SubnetMembership>(NodeFeatures.SubnetMembership).MakeIfNone(()=>new SubnetMembership());
            
            // Every address contributes its subnet with no filtering, so two addresses in one
            // subnet both pass that subnet to AddRange.
            IEnumerable<Subnet> subnetsFromInterfaceAddressList = from it in interfaceAddressesOfNode.Value select it.GetSubnet();
            bool added = subnetMembership.Value.AddRange(subnetsFromInterfaceAddressList);

            // SetFeature runs only when AddRange reports a change, so a node whose membership was
            // not altered is not rewritten.
            if (added)
            {
                node.SetFeature(subnetMembership.Value);
                return true;
            }
            return false;
        }
        #endregion
    }
}
