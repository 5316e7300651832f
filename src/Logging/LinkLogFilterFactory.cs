/*
 * Offers link filters under the factory name Link. Each filter is chosen by name and ignores its
 * parameter string. Apart from None and Any, they test a link's runtime type: Layer2 and Layer3
 * match on the layer interfaces, and the others match on a concrete link class. Create registers
 * them with case ignored and supplies only the link table.
 */
using System;
using System.Collections.Generic;

using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Links;


namespace ValteMex.Orion.Topology.Framework.Logging
{
    public sealed class LinkLogFilterFactory : BasicLogFilterFactory
    {
        private static void ThrowIfNull<T>(T input, string message)
            where T : class
        {
            if (input == null)
            {
                throw new ArgumentException(message);
            }
        }

        private static Func<ILinkTo, bool> MakeFunc(Func<ILinkTo, bool> fce)
        {
            return fce;
        }

        public static Func<ILinkTo, bool> None(string empty)
        {
            return LogNodeFilters.NoLinks();
        }

        public static Func<ILinkTo, bool> Any(string empty)
        {
            return LogNodeFilters.AllLinks();
        }

        /// <summary>
        /// The argument is never read, so any string, including null, yields the same filter.
        /// </summary>
        public static Func<ILinkTo, bool> Layer2(string empty)
        {
            return MakeFunc(link => link is ILayer2LinkTo);
        }

        public static Func<ILinkTo, bool> Layer3(string empty)
        {
            // A type test accepts every implementing class, so Layer3SubnetLinkTo links pass this
            // filter as well as their own filter.
            return MakeFunc(link => link is ILayer3LinkTo);
        }

        public static Func<ILinkTo, bool> Layer2DirectLinkTo(string empty)
        {
            return MakeFunc(link => link is Layer2DirectLinkTo);
        }

        public static Func<ILinkTo, bool> Layer2PortToPortLinkTo(string empty)
        {
            return MakeFunc(link => link is Layer2PortToPortLinkTo);
        }

        public static Func<ILinkTo, bool> Layer3NextHopLinkTo(string empty)
        {
            return MakeFunc(link => link is Layer3NextHopLinkTo);
        }

        public static Func<ILinkTo, bool> Layer3SubnetLinkTo(string empty)
        {
            // Layer3SubnetLinkTo is sealed, so this test matches exactly that class.
            return MakeFunc(link => link is Layer3SubnetLinkTo);
        }

        public static Func<ILinkTo, bool> Layer2CamBasedLinkTo(string empty)
        {
            return MakeFunc(link => link is Layer2CamBasedLinkTo);
        }

        public static ILogFilterFactory Create()
        {
            // Keys are matched with case ignored, so "layer2" and "LAYER2" both resolve to the
            // Layer2 builder.
            Dictionary<string, Func<string, Func<ILinkTo, bool>>> linkFilters = new Dictionary<string, Func<string, Func<ILinkTo, bool>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "None", None },
                { "Any", Any },

                { "Layer2", Layer2 },
                { "Layer3", Layer3 },

                { "Layer2DirectLinkTo", Layer2DirectLinkTo },
                { "Layer2PortToPortLinkTo", Layer2PortToPortLinkTo },
                { "Layer3NextHopLinkTo", Layer3NextHopLinkTo },
                { "Layer3SubnetLinkTo", Layer3SubnetLinkTo },
                { "Layer2CamBasedLinkTo", Layer2CamBasedLinkTo }
            };

            // The node and feature tables are passed as null here, while FeatureLogFilterFactory
            // passes empty dictionaries for the kinds it doesn't use. GetLinkFilter is the only
            // method that reads a table this factory fills.
            return new LinkLogFilterFactory("Link",
                                           null,
                                           null,
                                           linkFilters);
        }

        /// <summary>
        /// The constructor is private, so instances come only from Create.
        /// </summary>
        private LinkLogFilterFactory(string uniqueName,
                                     Dictionary<string, Func<string, Func<INode, bool>>> nodeFilters,
                                     Dictionary<string, Func<string, Func<IFeature, bool>>> featureFilters,
                                     Dictionary<string, Func<string, Func<ILinkTo, bool>>> linkFilters)
            : base(uniqueName, nodeFilters, featureFilters, linkFilters)
        {
        }
    }
}
