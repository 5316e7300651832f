/*
 * Keeps a set of CdpDeviceID values as a node feature that can be merged from a duplicate node.
 * Its hash is the sum of its items' hashes, so insertion order does not affect it.
 */
using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class CdpDeviceIDList : HashSetBasedFeature<CdpDeviceID>, IFeatureMerge, IGetHash
    {
        public override int FeatureID
        {
            get { return NodeFeatures.CdpDeviceIDList; }
        }

        /// <summary>
        /// Copies the duplicate node's IDs into the existing node's list rather than into this
        /// instance, and returns whatever AddRange reports.
        /// </summary>
        public bool Merge(INode existingNode, INode duplicate)
        {
            var existingNodeFeature = existingNode.GetFeature<CdpDeviceIDList>(NodeFeatures.CdpDeviceIDList).Value;
            var duplicateFeature = duplicate.GetFeature<CdpDeviceIDList>(NodeFeatures.CdpDeviceIDList).Value;

            return existingNodeFeature.AddRange(duplicateFeature);
        }

        public override string ToString()
        {
            // string.Join calls ToString on each ID and separates them with ", ".
            return string.Join(", ", this);
        }

        public int GetHash()
        {
            return ComputeHashBySum();
        }
    }
}
