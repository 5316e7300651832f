/*
 * An empty marker interface for phase actions.
 */
namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface ITopologyPhaseAction
    {
    }
}
