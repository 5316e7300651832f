/*
 * A marker subtype of ILinkTo with no members, so that layer-3 links can be picked out by type,
 * for example with INode.GetLinksOfType.
 */
namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface ILayer3LinkTo : ILinkTo
    {
    }
}
