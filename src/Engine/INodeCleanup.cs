/*
 * A contract for releasing state through a single DoCleanup call.
 */
namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface INodeCleanup
    {
        void DoCleanup();
    }
}
