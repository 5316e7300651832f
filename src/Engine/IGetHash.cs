/*
 * A contract exposing an int hash through GetHash.
 */
namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface IGetHash
    {
        int GetHash();
    }
}
