/*
 * One named step of the calculation. It carries an Order, logging settings, direct link providers,
 * actions that need initialization and filters for new links. Its DoCleanup hook is called by
 * InternalTopologyPhase.CleanUp. Program creates phases with orders 1 and 2.
 */
using System.Collections.Generic;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface ITopologyPhase
    {
        string Name { get; }

        int Order { get; }

        ILoggingConfiguration LoggingConfiguration { get; }

        IEnumerable<ILinkProvider> DirectLinkProviders { get; }

        IEnumerable<ITopologyPhaseActionInit> ProvidersWithInit { get; }

        IEnumerable<INewLinksFilter> NewLinkFilters { get; }

        void DoCleanup();
    }
}
