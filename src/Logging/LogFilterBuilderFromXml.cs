/*
 * Turns an XML filter configuration into one predicate over nodes, features or links. The three
 * public entry points differ only in which creator method of the factory manager they pass down.
 * The shared generic code walks the element tree recursively: filter and notFilter leaves become
 * predicates from that creator, and and, or and not elements combine them. All creator calls
 * happen while the tree is parsed, so the returned delegate only composes leaf predicates that are
 * already built. Malformed structure raises ArgumentException during building, not during
 * evaluation.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Logging
{
    public sealed class LogFilterBuilderFromXml
    {
        public static Func<INode, bool> CreateForNode(ILogFilterFactoryManager factory, XElement filterCfg)
        {
            return getRootFilter(factory.GetNodeFilter, filterCfg);
        }

        public static Func<IFeature, bool> CreateForFeature(ILogFilterFactoryManager factory, XElement filterCfg)
        {
            return getRootFilter(factory.GetFeatureFilter, filterCfg);
        }

        public static Func<ILinkTo, bool> CreateForLink(ILogFilterFactoryManager factory, XElement filterCfg)
        {
            return getRootFilter(factory.GetLinkFilter, filterCfg);
        }

        /// <summary>
        /// Only child elements count, so text, comments and whitespace between them are ignored.
        /// The configuration element is just a wrapper, so zero children, or two or more, are
        /// rejected.
        /// </summary>
        private static Func<T, bool> getRootFilter<T>(Func<string, string, string, Func<T, bool>> creator, XElement elem)
        {
            var filters = elem.Nodes()
                .Where(it => it.NodeType == XmlNodeType.Element)
                .Cast<XElement>()
                .ToArray();

            if (filters.Count() != 1)
            {
                throw new ArgumentException("Filter element can have only one element.");
            }

            var filter = filters.First();

            return getFilter(creator, filter);
        }

        /// <summary>
        /// Names are matched case-insensitively on the local name only, so a namespace or AND
        /// versus and makes no difference. Any other name aborts the whole build.
        /// </summary>
        private static Func<T, bool> getFilter<T>(Func<string, string, string, Func<T, bool>> creator, XElement item)
        {
            if (item.Name.LocalName.Equals("filter", StringComparison.OrdinalIgnoreCase))
            {
                return getSimpleFilter(creator, item);
            }

            if (item.Name.LocalName.Equals("notFilter", StringComparison.OrdinalIgnoreCase))
            {
                // notFilter is shorthand for a negated leaf. It reads the same three attributes as
                // filter, so <notFilter .../> behaves like <not><filter .../></not>.
                return createNot(getSimpleFilter(creator, item));
            }

            if (item.Name.LocalName.Equals("and", StringComparison.OrdinalIgnoreCase))
            {
                return getAndFilter(creator, item);
            }

            if (item.Name.LocalName.Equals("or", StringComparison.OrdinalIgnoreCase))
            {
                return getOrFilter(creator, item);
            }

            if (item.Name.LocalName.Equals("not", StringComparison.OrdinalIgnoreCase))
            {
                return getNotFilter(creator, item);
            }

            throw new ArgumentException("Unknown filter " + item.Name.LocalName);
        }

        private static Func<T, bool> getNotFilter<T>(Func<string, string, string, Func<T, bool>> creator, XElement filter)
        {
            var subfilters = filter.Nodes()
                .Where(it => it.NodeType == XmlNodeType.Element)
                .Cast<XElement>()
                .ToArray();

            if (subfilters.Count() != 1)
            {
                throw new ArgumentException("NOT filter has to have exactly one sub-filter.");
            }

            return createNot(getFilter(creator, subfilters.First()));
        }

        /// <summary>
        /// Each child is built recursively, so nesting depth is unlimited. An empty and (or or) is
        /// rejected rather than treated as true or false.
        /// </summary>
        private static Func<T, bool> getAndFilter<T>(Func<string, string, string, Func<T, bool>> creator, XElement filter)
        {
            var subfilters = filter.Nodes()
                .Where(it => it.NodeType == XmlNodeType.Element)
                .Cast<XElement>()
                .ToArray();

            if (!subfilters.Any())
            {
                throw new ArgumentException("AND filter has to have at least one sub-filter.");
            }

            var filterFces = subfilters
                .Select(it => getFilter(creator, it))
                .ToArray();

            return makeAnd(filterFces);
        }

        private static Func<T, bool> getOrFilter<T>(Func<string, string, string, Func<T, bool>> creator, XElement filter)
        {
            var subfilters = filter.Nodes()
                .Where(it => it.NodeType == XmlNodeType.Element)
                .Cast<XElement>()
                .ToArray();

            if (!subfilters.Any())
            {
                throw new ArgumentException("OR filter has to have at least one sub-filter.");
            }

            var filterFces = subfilters
                .Select(it => getFilter(creator, it))
                .ToArray();

            return makeOr(filterFces);
        }

        /// <summary>
        /// All stops at the first false result, so predicates run in document order. For example,
        /// with children f1, f2, f3 and f1 returning false, f2 and f3 are never called.
        /// </summary>
        private static Func<T, bool> makeAnd<T>(Func<T, bool>[] fces)
        {
            return it => fces.All(fce => fce(it));
        }

        private static Func<T, bool> makeOr<T>(Func<T, bool>[] fces)
        {
            // Any stops at the first true result, mirroring makeAnd.
            return it => fces.Any(fce => fce(it));
        }


        private static Func<T, bool> getSimpleFilter<T>(Func<string, string, string, Func<T, bool>> creator, XElement filter)
        {
            // Attribute names are matched exactly, including case, unlike element names. An
            // attribute that is present but empty still passes this check.
            if (filter.Attribute("factory") == null || filter.Attribute("filter") == null || filter.Attribute("parameters") == null)
            {
                throw new ArgumentException("Filter has to have factory, filter and parameters attributes.");
            }

            string factoryName = filter.Attribute("factory").Value;
            string filterName = filter.Attribute("filter").Value;
            string filterParams = filter.Attribute("parameters").Value;

            // With LogFilterManager as the manager, an unknown factory or filter name does not
            // throw here. It yields a predicate that returns false, so inside not or notFilter
            // that leaf accepts everything.
            return creator(factoryName, filterName, filterParams);
        }

        private static Func<T, bool> createNot<T>(Func<T, bool> fce)
        {
            return it => !fce(it);
        }
    }
}
