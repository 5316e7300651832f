/*
 * Filters the links held by a NewNodeLinksManager, with every node reachable through the
 * repository.
 */
using ValteMex.Orion.Topology.Framework.Engine.Internals;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface INewLinksFilter
    {
        void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager);
    }
}
