/*
 * Pairs a node with the LinksStorage that collects its links; NewNodeLinksManager files these
 * pairs under the node's Id.
 */
namespace ValteMex.Orion.Topology.Framework.Engine.Internals
{
    public sealed class NewNodeLinks
    {
        public NewNodeLinks(INode node, LinksStorage links)
        {
            Node = node;
            Links = links;
        }

        public INode Node { get; private set; }

        public LinksStorage Links { get; private set; }
    }
}
