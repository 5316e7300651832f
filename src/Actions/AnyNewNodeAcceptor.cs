/*
 * Accepts every new node without checking any of its features.
 */
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Actions
{
    public class AnyNewNodeAcceptor : INewNodeAcceptor
    {
        public bool Accepts(INode newNode)
        {
            return true;
        }
    }
}
