namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface IFeatureProvider
    {
        // returns true if at least one feature has been added or changed
        bool AddFeatures(INode node);
    }
}
