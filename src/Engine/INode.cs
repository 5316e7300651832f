using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface INode
    {
        NID Id { get; }

        Maybe<T> GetFeature<T>(int featureId);

        Maybe<T> GetFeature<T>();

        IEnumerable<IFeature> GetFeatures();

        bool HasFeature(int featureId);

        // replaces the feature of the same id; null sets nothing
        void SetFeature<T>(T feature) where T : IFeature;

        // returns true if the feature has been set
        bool SetFeatureIfMissing<T>(T feature) where T : IFeature;

        bool SetFeatureIfMissing<T>(Maybe<T> feature) where T : IFeature;

        void AddLinkTo(ILinkTo link);

        IEnumerable<T> GetLinksOfType<T>();
    }
}
