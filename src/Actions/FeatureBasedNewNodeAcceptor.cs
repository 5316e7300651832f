/*
 * Accepts a new node only when it carries the feature whose id was given to the constructor.
 */
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Actions
{
    public sealed class FeatureBasedNewNodeAcceptor : INewNodeAcceptor
    {
        private readonly int featureId;

        public FeatureBasedNewNodeAcceptor(int featureId)
        {
            this.featureId = featureId;
        }

        public bool Accepts(INode newNode)
        {
            return newNode.HasFeature(featureId);
        }
    }
}
