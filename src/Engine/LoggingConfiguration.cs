/*
 * Bundles four logging filters into a configuration that can only be made through the static
 * factories, because the constructor is private. The setters are also private, so the properties
 * can't be reassigned afterwards. CreateEmpty goes through Create, passing a freshly made disabled
 * filter for every slot.
 */
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Logging;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public sealed class LoggingConfiguration : ILoggingConfiguration
    {
        public static ILoggingConfiguration CreateEmpty()
        {
            return Create(LoggingFilter.CreateDisabled(), LoggingFilter.CreateDisabled(), LoggingFilter.CreateDisabled(),
                LoggingFilterLinksFiltering.CreateDisabled());
        }

        public static ILoggingConfiguration Create(LoggingFilter addedNode, LoggingFilter addingFeatures,
            LoggingFilter generatingLinks, LoggingFilterLinksFiltering linksFiltering)
        {
            // All four arguments are checked in parameter order before any object is built.
            ParameterCheck.IsNotNull(addedNode, "addedNode");
            ParameterCheck.IsNotNull(addingFeatures, "addingFeatures");
            ParameterCheck.IsNotNull(generatingLinks, "generatingLinks");
            ParameterCheck.IsNotNull(linksFiltering, "linksFiltering");

            // The object initializer compiles because private setters are accessible inside the
            // class itself.
            return new LoggingConfiguration
            {
                AddedNode = addedNode,
                AddingFeatures = addingFeatures,
                GeneratingLinks = generatingLinks,
                LinksFiltering = linksFiltering
            };
        }

        private LoggingConfiguration()
        {
        }

        public LoggingFilter AddedNode { get; private set; }

        public LoggingFilter AddingFeatures { get; private set; }

        public LoggingFilter GeneratingLinks { get; private set; }

        public LoggingFilterLinksFiltering LinksFiltering { get; private set; }
    }
}
