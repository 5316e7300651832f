/*
 * Wraps another link provider under a fixed name. Every provider call is passed straight to the
 * wrapped one, and only ToString differs: it returns the given name instead of the wrapped
 * provider's text.
 */
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Actions.LinkProviders
{
    public sealed class NamedProxyLinkProvider : ILinkProvider, ITopologyPhaseAction
    {
        private readonly string name;
        private readonly ILinkProvider linkProvider;

        public bool CanGenerateNodes { get { return linkProvider.CanGenerateNodes; } }

        public NamedProxyLinkProvider(string name, ILinkProvider linkProvider)
        {
            // The name must be non-empty and the provider non-null, and both are checked before
            // either field is assigned.
            ParameterCheck.IsNonEmptyString(name, "name");
            ParameterCheck.IsNotNull(linkProvider, "linkProvider");

            this.name = name;
            this.linkProvider = linkProvider;
        }

        public void Actualize(INode nodeInfo)
        {
            linkProvider.Actualize(nodeInfo);
        }

        public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
        {
            return linkProvider.GetLinksToCurrentNodes(nodeInfo);
        }

        public Maybe<INode> GetNewNode(INode nodeInfo)
        {
            return linkProvider.GetNewNode(nodeInfo);
        }

        public void RejectDuplicate(INode existingNode, INode duplicate)
        {
            linkProvider.RejectDuplicate(existingNode, duplicate);
        }

        public override string ToString()
        {
            // The name is the only thing this wrapper adds, so anything that prints the provider
            // shows this name rather than the inner provider's own text.
            return name;
        }

    }
}
