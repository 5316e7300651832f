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
            var features = existingNode.GetFeature<InterfaceAddressList>(NodeFeatures.InterfaceAddressList);
            var existingNodeFeature = features.Value;
            var features1 = duplicate.GetFeature<InterfaceAddressList>(NodeFeatures.InterfaceAddressList);
            var duplicateFeature = features1.Value;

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
