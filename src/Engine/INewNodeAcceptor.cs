/*
 * A predicate that decides whether a newly created node is accepted.
 */
namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface INewNodeAcceptor
    {
        bool Accepts(INode newNode);
    }
}
