/*
 * Checks log filtering of a topology calculation and the XML that builds those filters. Filters is
 * one manager holding node, feature and link filter factories, and XML fragments are turned into
 * predicates through it. CalculateAndReadVerboseLog attaches a memory appender to the log4net root
 * and runs a one-phase CAM calculation under a given logging configuration. It returns the verbose
 * events of chosen engine and link-filter loggers as "LastName: message" strings and restores the
 * root afterwards. The other tests call filters directly on hand-built nodes and links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using ValteMex.Logging;
using ValteMex.Orion.Topology.Framework.Actions.FeatureProviders;
using ValteMex.Orion.Topology.Framework.Actions.LinkFilters;
using ValteMex.Orion.Topology.Framework.Actions.LinkProviders;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;
using ValteMex.Orion.Topology.Framework.Logging;
using Xunit;
using static ValteMex.Orion.Topology.Framework.Tests.Network;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// The factory attribute in the XML, such as Node, Feature or Link, selects one of these
        /// three factories.
        /// </summary>
        private static readonly ILogFilterFactoryManager Filters =
            new LogFilterManager(new[] { NodeLogFilterFactory.Create(), FeatureLogFilterFactory.Create(), LinkLogFilterFactory.Create() });

        /// <summary>
        /// Only events from these loggers are kept, so other verbose output cannot change the
        /// asserted lines and counts.
        /// </summary>
        private static readonly string[] CalculationLoggers =
        {
            typeof(TopologyEngine).FullName + ".AddedNodes", typeof(TopologyEngine).FullName + ".AddingFeatures",
            typeof(TopologyEngine).FullName + ".GeneratingLinks", "ValteMex.Orion.Topology.Framework.LinkFilters.RemoveLinksToBridge",
        };

        /// <summary>
        /// Wraps fragments in a filter root so that several sibling elements still parse as one
        /// document. A root with more than one child is then refused when the filter is built.
        /// </summary>
        private static XElement Xml(string filter) => XElement.Parse("<filter>" + filter + "</filter>");

        private static Func<INode, bool> NodeFilter(string filter) => LogFilterBuilderFromXml.CreateForNode(Filters, Xml(filter));

        // sw1 (10.0.0.1) sees host h11 and switch sw2 in its CAM table
        private static List<string> CalculateAndReadVerboseLog(ILoggingConfiguration logging)
        {
            // The appender and the Verbose level are put on the shared root only for this run. The
            // finally block removes the appender and sets the level back to Debug, even if the run
            // throws.
            var repository = (Hierarchy)LogManager.GetRepository(typeof(Log).Assembly);
            var appender = new MemoryAppender();
            repository.Root.AddAppender(appender);
            repository.Root.Level = Level.Verbose;
            repository.Configured = true;
            try
            {
                var factory = new NodeFactory();
                var phase = TopologyPhase.Create("cam", 1, logging);
                // Seeds nodes 1, 2 and 11. CAM links are generated from CAM tables, and the
                // RemoveLinksToBridge filter drops some of them and logs each removal.
                phase.AddDirectLinkProviders(InitLinkProvider.CreateByNodeID("seeds", factory, new[] { Id(1), Id(2), Id(11) }));
                phase.AddDirectLinkProviders(CamLinkProvider.Create("cam"));
                phase.AddNewLinkFilter(Layer2CamBasedLinksFilter.CreateByRemoveLinksToBridge());
                var nodes = new[] { 1, 2, 11 };
                Run(factory, phase, new[]
                {
                    SysNameFeatureProvider.CreateByNodeID(nodes, Id, it => Sysname.TryCreate(it < 10 ? "sw" + it : "h" + it)),
                    IpAddressListFeatureProvider.CreateByNodeId(nodes, Id, it => Ip("10.0.0." + it)),
                    MacAddressFeatureProvider.CreateByNodeId(nodes, Id, it => Mac(it.ToString("x12"))),
                    CamTableFeatureProvider.CreateByNodeID(new[] { (1, 5, 11), (1, 1, 2), (2, 3, 1) }, it => Id(it.Item1), it => PortID.TryCreate(it.Item2), it => Mac(it.Item3.ToString("x12"))),
                });
                // Each line is labelled with the last dotted part of its logger name, as in
                // "AddedNodes: sw1".
                return appender.GetEvents().Where(it => it.Level == Level.Verbose && CalculationLoggers.Contains(it.LoggerName))
                    .Select(it => it.LoggerName.Split('.').Last() + ": " + it.RenderedMessage).ToList();
            }
            finally
            {
                repository.Root.RemoveAppender(appender);
                repository.Root.Level = Level.Debug;
            }
        }

        [Fact]
        public void Calculation_LogsOnlyTheNodesFeaturesAndLinksChosenByXmlFilters()
        {
            // The node filter passes sw1 by IP or node IDs 2 or 3, so it passes sw2 but never h11;
            // lists accept both ';' and ','. The feature filter passes only feature IDs 2
            // (Sysname) and 6 (IpAddressList), as the expected log lines show.
            var nodes = NodeFilter("<or><filter factory='Node' filter='HasIpAddress' parameters='10.0.0.1'/><filter factory='Node' filter='HasAnyNodeID' parameters='2;3'/></or>");
            var features = LogFilterBuilderFromXml.CreateForFeature(Filters, Xml("<filter factory='Feature' filter='WithAnyFeatureID' parameters='2,6'/>"));
            var links = LogFilterBuilderFromXml.CreateForLink(Filters, Xml("<filter factory='Link' filter='Layer2CamBasedLinkTo' parameters=''/>"));
            // The same node and feature filters are passed to every part of the configuration,
            // with the CAM link filter added to the parts that log links.
            var logging = LoggingConfiguration.Create(LoggingFilter.Create(nodes, features), LoggingFilter.Create(nodes, features),
                LoggingFilter.Create(nodes, features, links), LoggingFilterLinksFiltering.Create(nodes, nodes, links));

            var log = CalculateAndReadVerboseLog(logging);

            // Each chosen node logs a feature header followed by that feature's value, only for
            // Sysname and IpAddressList, and only for sw1 and sw2.
            var switchFeatures = new[] { "Feature: Sysname (ID 2)", "sw1", "Feature: IpAddressList (ID 6)", "10.0.0.1", "Feature: Sysname (ID 2)", "sw2", "Feature: IpAddressList (ID 6)", "10.0.0.2" };
            Assert.Equal(switchFeatures.Select(it => "AddedNodes: " + it), log.Where(it => it.StartsWith("AddedNodes: ") && !it.Contains("Node ID:")));
            Assert.Contains("AddingFeatures: 10.0.0.2", log);
            Assert.DoesNotContain(log, it => it.EndsWith("h11") || it.EndsWith("10.0.0.11"));
            // Three CAM links are logged as generated, one per CAM row, and two of them are logged
            // as removed.
            Assert.Equal(3, log.Count(it => it.StartsWith("GeneratingLinks: From")));
            Assert.Equal(2, log.Count(it => it.StartsWith("RemoveLinksToBridge: Removed link")));
            // With an empty configuration none of these loggers writes a verbose event.
            Assert.Empty(CalculateAndReadVerboseLog(LoggingConfiguration.CreateEmpty()));
        }

        [Fact]
        public void XmlFilters_CombineElementsAndRefuseMalformedOnes()
        {
            var factory = new NodeFactory();
            var sw5 = factory.NewNode(Id(5), Sysname.TryCreate("sw5"));
            sw5.Feature<IpAddressList>().Add(Ip("10.0.0.5"));
            var bare = factory.NewNode();
            // factory='node' in lower case is accepted, so factory names ignore case. Feature ID 1
            // is the NodeID feature, as the WithFeatureID check on NodeID below shows.
            const string hasNodeId = "<filter factory='node' filter='HasFeature' parameters='1'/>";
            const string hasIp = "<filter factory='Node' filter='HasAnyIpAddress' parameters='10.0.0.9,10.0.0.5'/>";

            Assert.True(NodeFilter(hasNodeId)(sw5));
            // notFilter negates its filter. sw5 has NodeID 5, so the result is false.
            Assert.False(NodeFilter("<notFilter factory='Node' filter='HasNodeID' parameters='5'/>")(sw5));
            Assert.True(NodeFilter("<and>" + hasNodeId + hasIp + "<filter factory='Node' filter='HasAllFeatures' parameters='1;2;6'/></and>")(sw5));
            Assert.False(NodeFilter("<and>" + hasNodeId + hasIp + "</and>")(bare));
            // or passes when any child passes, even next to a None child.
            Assert.True(NodeFilter("<or><filter factory='Node' filter='None' parameters=''/>" + hasIp + "</or>")(sw5));
            Assert.True(NodeFilter("<not><filter factory='Node' filter='HasAnyFeatures' parameters='1,2'/></not>")(bare));
            // HasID tests the Id the factory assigned, not the NodeID feature, so it matches a
            // node that has no NodeID.
            Assert.True(NodeFilter("<filter factory='Node' filter='HasID' parameters='" + bare.Id.Value + "'/>")(bare));

            // An unknown element, a not with two children, an and or or with no children, and two
            // filters at the root all throw ArgumentException.
            Assert.Throws<ArgumentException>(() => NodeFilter("<xor>" + hasNodeId + "</xor>"));
            Assert.Throws<ArgumentException>(() => NodeFilter("<not>" + hasNodeId + hasIp + "</not>"));
            Assert.Throws<ArgumentException>(() => NodeFilter("<and></and>"));
            Assert.Throws<ArgumentException>(() => NodeFilter("<or/>"));
            Assert.Throws<ArgumentException>(() => NodeFilter(hasNodeId + hasIp));
        }

        [Fact]
        public void FilterManager_FallsBackToMatchingNothingForUnknownNamesOrBadParameters()
        {
            var sw5 = new NodeFactory().NewNode(Id(5), Sysname.TryCreate("sw5"));
            var link = new Layer2DirectLinkTo(new NID(1), new NID(2));

            // GetNodeFilter never throws in these cases. An unknown factory, an unknown filter
            // name, a factory of the wrong kind or a parameter that does not parse each give a
            // filter that passes nothing.
            Assert.True(Filters.GetNodeFilter("Node", "Any", null)(sw5));
            Assert.False(Filters.GetNodeFilter("Switch", "Any", null)(sw5));
            Assert.False(Filters.GetNodeFilter("Node", "HasColour", "red")(sw5));
            Assert.False(Filters.GetNodeFilter("Link", "Any", null)(sw5));
            Assert.False(Filters.GetNodeFilter("Node", "HasNodeID", "five")(sw5));
            Assert.True(Filters.GetFeatureFilter("Feature", "WithFeatureID", "1")(sw5.Feature<NodeID>()));
            Assert.False(Filters.GetFeatureFilter("Feature", "WithFeatureID", "x")(sw5.Feature<NodeID>()));
            Assert.False(Filters.GetFeatureFilter("Node", "Any", null)(sw5.Feature<NodeID>()));
            // A Layer2DirectLinkTo passes the Layer2 filter but not Layer2Direct or Layer3.
            Assert.True(Filters.GetLinkFilter("Link", "Layer2", null)(link));
            Assert.False(Filters.GetLinkFilter("Link", "Layer3", null)(link));
            Assert.False(Filters.GetLinkFilter("Link", "Layer2Direct", null)(link));
        }

        [Fact]
        public void NodeFilters_RefuseParametersThatDoNotParse()
        {
            // Called directly, the factory methods throw instead. A bad IP, NodeID 0 or a
            // non-number in an ID list gives ArgumentException; non-numeric feature IDs or node
            // Ids give FormatException.
            Assert.Throws<ArgumentException>(() => NodeLogFilterFactory.HasIpAddress("10.0.0.300"));
            Assert.Throws<ArgumentException>(() => NodeLogFilterFactory.HasAnyIpAddress("10.0.0.1;host"));
            Assert.Throws<ArgumentException>(() => NodeLogFilterFactory.HasNodeID("0"));
            Assert.Throws<ArgumentException>(() => NodeLogFilterFactory.HasAnyNodeID("1,x"));
            Assert.Throws<FormatException>(() => NodeLogFilterFactory.HasAllFeatures("1;two"));
            Assert.Throws<FormatException>(() => NodeLogFilterFactory.HasID("first"));
        }
    }
}
