/*
 * Offers the feature filters None, Any, WithFeatureID and WithAnyFeatureID under the factory name
 * Feature. Each builder takes the parameter string, parses it once when the filter is built, and
 * returns a predicate over IFeature. Create registers the builders by name with case ignored and
 * gives empty node and link tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Logging
{
    public sealed class FeatureLogFilterFactory : BasicLogFilterFactory
    {
        private static void ThrowIfNull<T>(T input, string message)
            where T : class
        {
            if (input == null)
            {
                throw new ArgumentException(message);
            }
        }

        private static Func<IFeature, bool> MakeFunc(Func<IFeature, bool> fce)
        {
            return fce;
        }

        public static Func<IFeature, bool> None(string empty)
        {
            return LogNodeFilters.NoFeature();
        }

        public static Func<IFeature, bool> Any(string empty)
        {
            return LogNodeFilters.AllFeatures();
        }

        public static Func<IFeature, bool> WithFeatureID(string featureId)
        {
            // int.Parse throws on text that is not a whole number in Int32 range. The parsed id is
            // captured, so each feature test is a plain comparison. Example: "12" keeps only
            // features whose FeatureID is 12.
            int id = int.Parse(featureId);

            return MakeFunc(feature => feature.FeatureID == id);
        }

        public static Func<IFeature, bool> WithAnyFeatureID(string featureIdList)
        {
            // Commas and semicolons both separate ids, and int.Parse accepts spaces around a
            // number, so "3, 5;7" gives {3, 5, 7}. An empty entry, such as one left by a trailing
            // comma, makes int.Parse throw.
            IReadOnlySet<int> idSet = featureIdList.Split(',', ';').Select(int.Parse).ToReadOnlySet();

            return MakeFunc(feature => idSet.Contains(feature.FeatureID));
        }

        public static ILogFilterFactory Create()
        {
            // OrdinalIgnoreCase lets "withfeatureid" pick the same builder as "WithFeatureID".
            Dictionary<string, Func<string, Func<IFeature, bool>>> featureFilters = new Dictionary<string, Func<string, Func<IFeature, bool>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "None", None },
                { "Any", Any },

                { "WithFeatureID", WithFeatureID },
                { "WithAnyFeatureID", WithAnyFeatureID }
            };

            return new FeatureLogFilterFactory("Feature",
                                               new Dictionary<string, Func<string, Func<INode, bool>>>(),
                                               featureFilters,
                                               new Dictionary<string, Func<string, Func<ILinkTo, bool>>>());
        }

        private FeatureLogFilterFactory(string uniqueName,
                                        Dictionary<string, Func<string, Func<INode, bool>>> nodeFilters,
                                        Dictionary<string, Func<string, Func<IFeature, bool>>> featureFilters,
                                        Dictionary<string, Func<string, Func<ILinkTo, bool>>> linkFilters)
            : base(uniqueName, nodeFilters, featureFilters, linkFilters)
        {
        }
    }
}
