/*
 * Bundles what a topology run is configured with: the node factory, phases, duplicate detectors,
 * feature providers and numeric limits. The constructor copies every incoming sequence into its
 * own list, and CleanUpProviders later swaps the provider and detector sequences for empty ones.
 */
using System.Collections.Generic;
using System.Linq;


namespace ValteMex.Orion.Topology.Framework.Engine
{
    public sealed class TopologyConfiguration
    {
        public INodeFactory NodeFactory { get; private set; }
        public IEnumerable<IDuplicateDetector> DuplicateDetectors { get; private set; }
        public IEnumerable<IFeatureProvider> FeatureProviders { get; private set; }
        /// <summary>
        /// Phases alone has a public setter, so code outside the class can replace the phase
        /// sequence after construction.
        /// </summary>
        public IEnumerable<ITopologyPhase> Phases { get; set; }
        public TopologySettings Settings { get; private set; }

        /// <summary>
        /// Passes a freshly constructed TopologySettings, so this overload gets the default limits.
        /// </summary>
        public TopologyConfiguration(INodeFactory nodeFactory,
            IEnumerable<ITopologyPhase> phases,
            IEnumerable<IDuplicateDetector> duplicateDetectors,
            IEnumerable<IFeatureProvider> featureProviders
            ) : this(nodeFactory, phases, duplicateDetectors, featureProviders, new TopologySettings())
        {
        }

        public TopologyConfiguration(INodeFactory nodeFactory,
            IEnumerable<ITopologyPhase> phases,
            IEnumerable<IDuplicateDetector> duplicateDetectors,
            IEnumerable<IFeatureProvider> featureProviders,
            TopologySettings settings)
        {
            this.NodeFactory = nodeFactory;

            // Copying into new lists means later changes to the caller's collections are not seen
            // here; a null sequence makes the List constructor throw ArgumentNullException.
            Phases = new List<ITopologyPhase>(phases);
            DuplicateDetectors = new List<IDuplicateDetector>(duplicateDetectors);
            FeatureProviders = new List<IFeatureProvider>(featureProviders);

            Settings = settings;

        }

        internal void CleanUpProviders()
        {
            // Replaces the references rather than clearing the lists, so the lists built in the
            // constructor are no longer reachable through these properties.
            FeatureProviders = Enumerable.Empty<IFeatureProvider>();
            DuplicateDetectors = Enumerable.Empty<IDuplicateDetector>();
        }
    }
}
