/*
 * Wraps another feature provider with a name, passing AddFeatures straight through and showing the
 * name and the wrapped type in ToString.
 */
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Actions.FeatureProviders
{
    public sealed class NamedProxyFeatureProvider : IFeatureProvider
    {
        public string Name { get; private set; }

        public IFeatureProvider FeatureProvider { get; private set; }

        public NamedProxyFeatureProvider(IFeatureProvider provider, string name)
        {
            // The null and empty checks run before any assignment, so ToString can use Name and
            // FeatureProvider without guards.
            ParameterCheck.IsNotNull(provider, "provider", null);
            ParameterCheck.IsNonEmptyString(name, "name");

            Name = name;
            FeatureProvider = provider;
        }

        public bool AddFeatures(INode node)
        {
            return FeatureProvider.AddFeatures(node);
        }

        public override string ToString()
        {
            return "Feature provider: " + Name + " Type: " + FeatureProvider.GetType().FullName;
        }
    }
}
