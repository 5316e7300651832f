/*
 * Keeps a set of CdpEntryItem values as a node feature. Merge copies a duplicate node's items into
 * the existing node's list, and the hash is the sum of item hashes.
 */
using System.Linq;

using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class CdpEntryItemList : HashSetBasedFeature<CdpEntryItem>, IFeatureMerge, IGetHash
    {
        public override int FeatureID
        {
            get { return NodeFeatures.CdpEntryItemList; }
        }

        /// <summary>
        /// Both nodes are expected to carry this feature, since .Value is read from each lookup;
        /// the result is whatever AddRange reports.
        /// </summary>
        public bool Merge(INode existingNode, INode duplicate)
        {
            var existingNodeFeature = existingNode.GetFeature<CdpEntryItemList>(NodeFeatures.CdpEntryItemList).Value;
            var duplicateFeature = duplicate.GetFeature<CdpEntryItemList>(NodeFeatures.CdpEntryItemList).Value;

            return existingNodeFeature.AddRange(duplicateFeature);
        }

        public override string ToString()
        {
            return string.Join(", ",
                this
                .Select(it => it.ToString()));
        }

        public int GetHash()
        {
            return ComputeHashBySum();
        }
    }
}
