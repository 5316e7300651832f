/*
 * A contract that produces links for nodes. It takes nodes through Actualize, returns links to
 * existing nodes, may offer a new node as a Maybe, reports through CanGenerateNodes whether it can
 * create nodes, and takes an existing node with its duplicate through RejectDuplicate.
 */
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface ILinkProvider
    {
        bool CanGenerateNodes { get; }

        void Actualize(INode nodeInfo);

        IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo);

        Maybe<INode> GetNewNode(INode nodeInfo);

        void RejectDuplicate(INode existingNode, INode duplicate);
    }
}
