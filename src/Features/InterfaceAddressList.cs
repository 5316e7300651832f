/*
 * Keeps a set of InterfaceAddress values as a node feature. Merge pulls a duplicate node's
 * addresses into the existing node's list, and the hash is the sum of item hashes, which for these
 * items are IP hashes.
 */
using System.Linq;

using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class InterfaceAddressList : HashSetBasedFeature<InterfaceAddress>, IFeatureMerge, IGetHash
    {
        public override int FeatureID
        {
            get { return NodeFeatures.InterfaceAddressList; }
        }

        public bool Merge(INode existingNode, INode duplicate)
        {
            var existingNodeFeature = existingNode.GetFeature<InterfaceAddressList>(NodeFeatures.InterfaceAddressList).Value;
            var duplicateFeature = duplicate.GetFeature<InterfaceAddressList>(NodeFeatures.InterfaceAddressList).Value;

            return existingNodeFeature.AddRange(duplicateFeature);
        }

        public override string ToString()
        {
            // Each address prints as IP/prefix followed by "on" and its index, and the addresses
            // are joined with ", ".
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
