/*
 * Looks up node, feature and link predicates by a factory name together with the filter name and
 * parameter string that ILogFilterFactory takes.
 */
using System;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface ILogFilterFactoryManager
    {
        Func<INode, bool> GetNodeFilter(string factoryName, string filterName, string filterParameters);

        Func<IFeature, bool> GetFeatureFilter(string factoryName, string filterName, string filterParameters);

        Func<ILinkTo, bool> GetLinkFilter(string factoryName, string filterName, string filterParameters);
    }
}
