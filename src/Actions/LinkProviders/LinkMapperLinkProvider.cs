/*
 * Wraps another link provider and forwards every call to it, except link lookup. There, each link
 * it returns also goes through every mapper, and the mapped links are gathered with the originals
 * in one LinksStorage. Node creation, actualization, duplicate rejection and the display text all
 * come from the wrapped provider.
 */
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Actions.LinkProviders
{
    public sealed class LinkMapperLinkProvider : ILinkProvider, ITopologyPhaseAction
    {
        private readonly ILinkProvider linkProvider;
        private readonly List<ILinkMapper> mappers;
        
        public bool CanGenerateNodes { get { return linkProvider.CanGenerateNodes; } }

        public LinkMapperLinkProvider(ILinkProvider linkProvider, IEnumerable<ILinkMapper> linkMappers)
        {
            this.linkProvider = linkProvider;
            // ToList takes a snapshot of the mappers, so later changes to the passed sequence do
            // not reach this provider.
            mappers = linkMappers.ToList();
        }

        public void Actualize(INode nodeInfo)
        {
            linkProvider.Actualize(nodeInfo);
        }

        public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
        {
            var originalLinks = linkProvider.GetLinksToCurrentNodes(nodeInfo);
            var resultLinks = new LinksStorage();
            // Original links go into the result first, then each link's output from every mapper
            // in mapper order; with 2 links and 3 mappers, Map is called 6 times.
            resultLinks.AddRange(originalLinks);

            foreach (var link in originalLinks)
            {
                foreach (var mapper in mappers)
                {
                    var mappedLinks = mapper.Map(link);
                    resultLinks.AddRange(mappedLinks);
                }
            }

            return resultLinks.GetLinks();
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
            return linkProvider.ToString();
        }

    }
}
