/*
 * Carries three numeric limits with defaults of 20, 3 and 10000. It also has a copy constructor
 * that takes over all three values and a ToString that lists them.
 */
using System.Text;


namespace ValteMex.Orion.Topology.Framework.Engine
{
    public sealed class TopologySettings
    {
        public int MaxIterationForFeatureProviders { get; set; }

        public int MaxIdenticalHashesForNewNodes { get; set; }

        public int MaxNewNodesGeneratedByLinkProvider { get; set; }

        public TopologySettings()
        {
            MaxIterationForFeatureProviders = 20;
            MaxIdenticalHashesForNewNodes = 3;
            MaxNewNodesGeneratedByLinkProvider = 10000;
        }

        /// <summary>
        /// Copies the values one by one, so the new instance can be changed without affecting orig.
        /// </summary>
        public TopologySettings(TopologySettings orig)
        {
            MaxIterationForFeatureProviders = orig.MaxIterationForFeatureProviders;
            MaxIdenticalHashesForNewNodes = orig.MaxIdenticalHashesForNewNodes;
            MaxNewNodesGeneratedByLinkProvider = orig.MaxNewNodesGeneratedByLinkProvider;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each setting goes on its own line ending in \n; with the defaults, the second line
            // is "MaxIdenticalHashesForNewNodes = 3".
            sb.AppendFormat("MaxIterationForFeatureProviders = {0}\n", MaxIterationForFeatureProviders);
            sb.AppendFormat("MaxIdenticalHashesForNewNodes = {0}\n", MaxIdenticalHashesForNewNodes);
            sb.AppendFormat("MaxNewNodesGeneratedByLinkProvider = {0}\n", MaxNewNodesGeneratedByLinkProvider);
            return sb.ToString();
        }
    }
}
