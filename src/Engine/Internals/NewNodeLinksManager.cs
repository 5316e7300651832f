/*
 * Keeps one NewNodeLinks per node id and answers queries over them. The listing methods return
 * lists copied at call time, so callers can add nodes while iterating over them.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Engine.Internals
{
    public sealed class NewNodeLinksManager
    {
        private readonly Dictionary<NID, NewNodeLinks> linksByNode = new Dictionary<NID, NewNodeLinks>();

        public void AddNode(NewNodeLinks nodeLinks)
        {
            // Dictionary.Add throws if a pair for the same node id is already present, so each
            // node can be added only once.
            linksByNode.Add(nodeLinks.Node.Id, nodeLinks);
        }

        // returns null if the node has no entry
        public NewNodeLinks GetLinksForNode(NID nodeId)
        {
            NewNodeLinks nodeLinks;
            return linksByNode.TryGetValue(nodeId, out nodeLinks) ? nodeLinks : null;
        }

        public IEnumerable<NID> GetNodes()
        {
            return linksByNode.Keys.ToList();
        }

        public IEnumerable<NewNodeLinks> GetLinkStorages()
        {
            return linksByNode.Values.ToList();
        }

        public int GetTotalLinksCount()
        {
            // Sums the sizes of the copies GetLinks makes; for example, two nodes holding 3 and 2
            // links give 5.
            return linksByNode.Values.Sum(it => it.Links.GetLinks().Count());
        }
    }
}
