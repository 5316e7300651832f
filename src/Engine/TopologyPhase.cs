/*
 * Describes one named, ordered phase of the topology run and the actions it carries: link
 * providers and new-link filters, plus a separate list of added actions that also implement
 * ITopologyPhaseActionInit. Instances come only from the Create factories. Actions are registered
 * through the two Add methods and read through the three enumerable properties, and DoCleanup
 * empties all three lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValteMex.Orion.Topology.Framework.Common;


namespace ValteMex.Orion.Topology.Framework.Engine
{
    public sealed class TopologyPhase : ITopologyPhase
    {
        public string Name { get; private set; }
        public int Order { get; private set; }

        public ILoggingConfiguration LoggingConfiguration { get; private set; }

        private readonly List<ITopologyPhaseActionInit> initProviders = new List<ITopologyPhaseActionInit>();
        private readonly List<ILinkProvider> directLinkProviders = new List<ILinkProvider>();
        private readonly List<INewLinksFilter> newLinksFilters = new List<INewLinksFilter>();

        private TopologyPhase(string name, int order)
        {
            Name = name;
            Order = order;
        }

        public static TopologyPhase Create(string name, int order)
        {
            // This overload rejects a null or empty name itself before falling back to an empty
            // logging configuration; the three-argument overload repeats the name check through
            // ParameterCheck.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            return Create(name, order, ValteMex.Orion.Topology.Framework.Engine.LoggingConfiguration.CreateEmpty());
        }

        public static TopologyPhase Create(string name, int order, ILoggingConfiguration logCfg)
        {
            ParameterCheck.IsNonEmptyString(name, "name");
            ParameterCheck.IsNotNull(logCfg, "logCfg");

            return new TopologyPhase(name, order)
            {
                LoggingConfiguration = logCfg
            };
        }

        /// <summary>
        /// Returns the live list typed as IEnumerable, so enumerating after DoCleanup yields
        /// nothing, and adding during an enumeration invalidates the enumerator.
        /// </summary>
        public IEnumerable<ILinkProvider> DirectLinkProviders
        {
            get
            {
                return directLinkProviders;
            }
        }

        public IEnumerable<ITopologyPhaseActionInit> ProvidersWithInit
        {
            get
            {
                return initProviders;
            }
        }

        public IEnumerable<INewLinksFilter> NewLinkFilters
        {
            get
            {
                return newLinksFilters;
            }
        }

        public void DoCleanup()
        {
            directLinkProviders.Clear();
            initProviders.Clear();
            newLinksFilters.Clear();
        }

        public void AddDirectLinkProviders(ILinkProvider action)
        {
            // The as cast yields null for actions that do not implement ITopologyPhaseActionInit;
            // that null goes to AddWithNullCheck, and the same object is also kept in the typed
            // list below.
            initProviders.AddWithNullCheck(action as ITopologyPhaseActionInit);
            directLinkProviders.AddWithNullCheck(action);
        }

        public void AddNewLinkFilter(INewLinksFilter action)
        {
            initProviders.AddWithNullCheck(action as ITopologyPhaseActionInit);
            newLinksFilters.AddWithNullCheck(action);
        }

        public override string ToString()
        {
            // Counts are taken from the live lists; a phase named Discovery with two providers and
            // one filter prints "Discovery, 2 link providers, 1 filters".
            return String.Format("{0}, {1} link providers, {2} filters", Name, this.DirectLinkProviders.Count(), this.NewLinkFilters.Count());
        }
    }
}
