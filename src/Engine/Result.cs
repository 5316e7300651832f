/*
 * Copies the given nodes into a list at construction, so later changes to the source sequence
 * don't alter Nodes.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public sealed class Result
    {
        public Result(IEnumerable<INode> nodes)
        {
            Nodes = nodes.ToList();
        }

        public IEnumerable<INode> Nodes { get; private set; }
    }
}
