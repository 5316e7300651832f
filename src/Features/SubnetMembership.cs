/*
 * Holds a set of subnets under the SubnetMembership feature ID, kept apart from SubnetGateway's
 * set by that ID, and merges duplicate nodes' sets.
 */
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class SubnetMembership : HashSetBasedFeature<Subnet>, IFeatureMerge, IGetHash
    {
        public override int FeatureID
        {
            get { return NodeFeatures.SubnetMembership; }
        }

        public bool Merge(INode existingNode, INode duplicate)
        {
            // .Value is read on both sides without IsNone checks, so both nodes must carry this
            // feature; the existing set grows in place.
            var eExisting = existingNode.GetFeature<SubnetMembership>(this.FeatureID);
            var eDuplicate = duplicate.GetFeature<SubnetMembership>(this.FeatureID);
            return eExisting.Value.AddRange(eDuplicate.Value);
        }

        #region Formatting
        public override string ToString()
        {
            return string.Join(", ", this);
        }

        public int GetHash()
        {
            // The hash comes from the base class's ComputeHashBySum.
            return ComputeHashBySum();
        }
        #endregion
    }
}
