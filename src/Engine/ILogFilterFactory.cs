using System;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    // each filter getter returns null for an unknown filter name
    public interface ILogFilterFactory
    {
        string UniqueName { get; }

        Func<INode, bool> GetNodeFilter(string filterName, string filterParameters);

        Func<IFeature, bool> GetFeatureFilter(string filterName, string filterParameters);

        Func<ILinkTo, bool> GetLinkFilter(string filterName, string filterParameters);
    }
}
