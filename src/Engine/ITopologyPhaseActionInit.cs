/*
 * An initialization hook that receives the whole configuration, the phase it belongs to and that
 * phase's context.
 */
namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface ITopologyPhaseActionInit
    {
        void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase, TopologyPhaseContext phaseContext);
    }
}
