/*
 * A phase's logging settings: filters for added nodes, feature addition and link generation, plus
 * a dedicated filter type for link filtering.
 */
using ValteMex.Orion.Topology.Framework.Logging;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface ILoggingConfiguration
    {
        LoggingFilter AddedNode { get; }

        LoggingFilter AddingFeatures { get; }

        LoggingFilter GeneratingLinks { get; }

        LoggingFilterLinksFiltering LinksFiltering { get; }
    }
}
