using System.Collections.Generic;

namespace ValteMex.Orion.Topology.Framework.Engine.Internals
{
    public interface ITransitiveLinkManager
    {
        // true if target is reached from start (start itself counts) without passing through excluded
        bool AreTransitivelyConnected(NID excluded, NID start, NID target);

        // true if any node of targets other than excluded is reached from start without passing through excluded
        bool AreTransitivelyConnectedWithSomeNode(NID excluded, NID start, IReadOnlySet<NID> targets);
    }
}
