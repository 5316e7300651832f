namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface IFeatureMerge : IFeatureFormatter
    {
        // merges the feature of the duplicate into the existing node; returns true if the existing node changed
        bool Merge(INode existingNode, INode duplicate);
    }
}
