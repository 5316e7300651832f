/*
 * Holds a node's set of route table entries as a hash-set-based feature and merges a duplicate
 * node's entries into the existing node's set.
 */
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class RouteTableEntryList : HashSetBasedFeature<RouteTableEntry>, IFeatureMerge, IGetHash
    {
        public override int FeatureID
        {
            get { return NodeFeatures.RouteTable; }
        }

        public bool Merge(INode existingNode, INode duplicate)
        {
            // Both lists are read under this ID and .Value is taken without an IsNone check, so
            // both nodes are expected to carry the feature; the existing set grows in place and
            // AddRange's result is returned.
            var eList = existingNode.GetFeature<RouteTableEntryList>(this.FeatureID);
            var dList = duplicate.GetFeature<RouteTableEntryList>(this.FeatureID);
            return eList.Value.AddRange(dList.Value);
        }

        #region Formatting
        public override string ToString()
        {
            return string.Join(", ", this);
        }

        public int GetHash()
        {
            // Delegates to the base class's ComputeHashBySum over the set.
            return ComputeHashBySum();
        }
        #endregion
    }
}
