/*
 * Holds the nodes a phase starts from, copied into a private list at construction so later changes
 * to the caller's sequence are not reflected.
 */
using System.Collections.Generic;


namespace ValteMex.Orion.Topology.Framework.Engine
{
    public sealed class TopologyPhaseContext
    {
        public IEnumerable<INode> InputNodes { get; private set; }

        public TopologyPhaseContext(IEnumerable<INode> inputNodes)
        {
            InputNodes = new List<INode>(inputNodes);
        }
    }

}
