/*
 * Collects a node's STP bridge IDs in a hash-set-based feature and merges a duplicate node's set
 * into the existing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class StpBridgeIDList : HashSetBasedFeature<StpBridgeID>, IFeatureMerge, IGetHash
    {
        public override int FeatureID
        {
            get { return NodeFeatures.StpBridgeID; }
        }

        public bool Merge(INode existingNode, INode duplicate)
        {
            // Value is read straight away on both nodes, so each must carry this feature; the
            // existing list grows in place and AddRange's result is returned.
            var existingList = existingNode.GetFeature<StpBridgeIDList>(this.FeatureID).Value;
            var duplicateList = duplicate.GetFeature<StpBridgeIDList>(this.FeatureID).Value;
            return existingList.AddRange(duplicateList);
        }

        #region Formattting
        public override string ToString()
        {
            return String.Join(", ", this);
        }

        public int GetHash()
        {
            // Uses the base class's ComputeHashBySum over the set's elements.
            return ComputeHashBySum();
        }

        #endregion
    }
}
