/*
 * Turns a filter name plus a parameter string into a predicate over nodes, features or links.
 * Subclasses supply one dictionary per kind that maps a name to a builder. Each Get method looks
 * up the builder by name and calls it with the parameters on every request. The dictionaries are
 * kept by reference, so later changes to them are seen here.
 */
using System;
using System.Collections.Generic;

using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Logging
{
    public abstract class BasicLogFilterFactory : ILogFilterFactory
    {
        private readonly string uniqueName;
        private readonly Dictionary<string, Func<string, Func<INode, bool>>> nodeFilters;
        private readonly Dictionary<string, Func<string, Func<IFeature, bool>>> featureFilters;
        private readonly Dictionary<string, Func<string, Func<ILinkTo, bool>>> linkFilters;

        public BasicLogFilterFactory(string uniqueName,
                                     Dictionary<string, Func<string, Func<INode, bool>>> nodeFilters,
                                     Dictionary<string, Func<string, Func<IFeature, bool>>> featureFilters,
                                     Dictionary<string, Func<string, Func<ILinkTo, bool>>> linkFilters)
        {
            this.uniqueName = uniqueName;
            this.nodeFilters = nodeFilters;
            this.featureFilters = featureFilters;
            this.linkFilters = linkFilters;
        }
        
        /// <summary>
        /// These members are explicit interface implementations, so they can be reached only
        /// through an ILogFilterFactory reference.
        /// </summary>
        string ILogFilterFactory.UniqueName { get { return this.uniqueName; } }

        Func<INode, bool> ILogFilterFactory.GetNodeFilter(string filterName, string filterParameters)
        {
            Func<string, Func<INode, bool>> func = nodeFilters.GetValueOrNull(filterName);
            // A null lookup result leads to a null return instead of an exception, which leaves
            // the caller to decide what a missing filter means.
            if (func != null)
            {
                return func(filterParameters);
            }
            else
            {
                return null;
            }
        }

        Func<IFeature, bool> ILogFilterFactory.GetFeatureFilter(string filterName, string filterParameters)
        {
            Func<string, Func<IFeature, bool>> func = featureFilters.GetValueOrNull(filterName);
            if (func != null)
            {
                // The builder parses the parameters, so any exception it throws for bad input
                // passes straight out of this call.
                return func(filterParameters);
            }
            else
            {
                return null;
            }
        }

        Func<ILinkTo, bool> ILogFilterFactory.GetLinkFilter(string filterName, string filterParameters)
        {
            Func<string, Func<ILinkTo, bool>> func = linkFilters.GetValueOrNull(filterName);
            if (func != null)
            {
                return func(filterParameters);
            }
            else
            {
                return null;
            }
        }
    }
}
