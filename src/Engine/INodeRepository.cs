/*
 * Read access to nodes, either one by its NID or all of them.
 */
using System.Collections.Generic;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface INodeRepository
    {
        INode GetNodeById(NID id);

        IEnumerable<INode> AllNodes();
    }
}
