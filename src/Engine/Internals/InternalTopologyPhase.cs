/*
 * Pairs a phase with its own list copies of the configuration's feature providers and duplicate
 * detectors, taken at construction. Both cleanup methods replace those lists with empty sequences,
 * so later reads find no providers or detectors. CleanUp also runs the phase's own DoCleanup.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Engine.Internals
{
    public sealed class InternalTopologyPhase
    {
        public InternalTopologyPhase(ITopologyPhase phase, TopologyConfiguration configuration)
        {
            Phase = phase;
            // ToList takes snapshots here, so later changes to the configuration's sequences do
            // not reach this phase.
            FeatureProviders = configuration.FeatureProviders.ToList();
            DuplicateDetectors = configuration.DuplicateDetectors.ToList();
        }

        public ITopologyPhase Phase { get; private set; }

        public IEnumerable<IFeatureProvider> FeatureProviders { get; private set; }

        public IEnumerable<IDuplicateDetector> DuplicateDetectors { get; private set; }

        /// <summary>
        /// Only the provider and detector lists are emptied, and the phase itself is untouched.
        /// Repeated calls give the same result.
        /// </summary>
        public void CleanUpAfterNewNodesGenerated()
        {
            FeatureProviders = Enumerable.Empty<IFeatureProvider>();
            DuplicateDetectors = Enumerable.Empty<IDuplicateDetector>();
        }

        public void CleanUp()
        {
            CleanUpAfterNewNodesGenerated();
            // The local lists are emptied first, and the phase's own cleanup runs after that.
            Phase.DoCleanup();
        }
    }
}
