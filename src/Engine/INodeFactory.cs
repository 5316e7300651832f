/*
 * Creates nodes and, as an INodeRepository, also looks them up. Program passes one NodeFactory
 * both to providers and to the configuration.
 */
namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface INodeFactory : INodeRepository
    {
        INode Create();
    }
}
