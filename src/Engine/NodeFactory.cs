/*
 * Creates nodes with sequential ids and keeps every created node in a registry until that node's
 * DoCleanup removes it. Each node stores features keyed by FeatureID, so setting a feature
 * replaces any earlier one with the same id. Each node also keeps its links in a LinksStorage,
 * which drops duplicates. Nodes hold a reference back to the factory only to reach that registry.
 */
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public sealed class NodeFactory : INodeFactory
    {
        private readonly Dictionary<NID, INode> nodes = new Dictionary<NID, INode>();
        private int lastId;

        public INode Create()
        {
            // The pre-increment makes the first id 1, never the default NID value of 0, and ids
            // are not reused after cleanup.
            var node = new Node(this, new NID(++lastId));
            // Every new node starts with fresh IpAddressList and MacAddressList features.
            node.SetFeature(new IpAddressList());
            node.SetFeature(new MacAddressList());
            nodes.Add(node.Id, node);
            return node;
        }

        public INode GetNodeById(NID id)
        {
            // Throws KeyNotFoundException for an unknown or cleaned-up id rather than returning
            // null.
            return nodes[id];
        }

        public IEnumerable<INode> AllNodes()
        {
            return nodes.Values.ToList();
        }

        private sealed class Node : INode, INodeCleanup
        {
            private readonly NodeFactory factory;
            private readonly Dictionary<int, IFeature> features = new Dictionary<int, IFeature>();
            private readonly LinksStorage links = new LinksStorage();

            public Node(NodeFactory factory, NID id)
            {
                this.factory = factory;
                Id = id;
            }

            public NID Id { get; private set; }

            public Maybe<T> GetFeature<T>(int featureId)
            {
                IFeature feature;
                return features.TryGetValue(featureId, out feature) && feature is T
                    ? Maybe.Some((T)feature)
                    : Maybe.None<T>();
            }

            public Maybe<T> GetFeature<T>()
            {
                // Type-based lookup returns whichever matching feature the dictionary enumerates
                // first, which isn't ordered by feature id.
                return features.Values.OfType<T>().FirstOrNone();
            }

            public IEnumerable<IFeature> GetFeatures()
            {
                return features.Values.ToList();
            }

            public bool HasFeature(int featureId)
            {
                return features.ContainsKey(featureId);
            }

            public void SetFeature<T>(T feature) where T : IFeature
            {
                if (feature != null)
                {
                    features[feature.FeatureID] = feature;
                }
            }

            public bool SetFeatureIfMissing<T>(T feature) where T : IFeature
            {
                if (feature == null || HasFeature(feature.FeatureID))
                {
                    return false;
                }
                SetFeature(feature);
                return true;
            }

            public bool SetFeatureIfMissing<T>(Maybe<T> feature) where T : IFeature
            {
                return feature.HasValue && SetFeatureIfMissing(feature.Value);
            }

            public void AddLinkTo(ILinkTo link)
            {
                links.AddLinkTo(link);
            }

            public IEnumerable<T> GetLinksOfType<T>()
            {
                return links.GetLinksOfType<T>();
            }

            public void DoCleanup()
            {
                // Only unregisters the node from the factory; its features and links are left in
                // place.
                factory.nodes.Remove(Id);
            }
        }
    }
}
