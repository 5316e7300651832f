/*
 * Anything attached to a node exposes an int FeatureID, which INode uses to look up, test and
 * replace features.
 */
namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface IFeature
    {
        int FeatureID { get; }
    }
}
