using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Engine.Internals
{
    // stops a link provider that keeps proposing nodes with the same features
    public sealed class RepeatedNodeDetector
    {
        private int lastHash;
        private int repeats;

        public RepeatedNodeDetector(int allowedRepeats)
        {
            AllowedRepeats = allowedRepeats;
        }

        public int AllowedRepeats { get; private set; }

        public void Reset()
        {
            repeats = 0;
        }

        // returns false once more than AllowedRepeats consecutive nodes have had the same hash
        public bool CheckNewNode(INode node)
        {
            var hash = node.GetFeatures()
                .OrderBy(it => it.FeatureID)
                .Aggregate(17, (current, it) => unchecked(current * 31 + it.FeatureID + ((it as IGetHash)?.GetHash() ?? 0)));
            repeats = repeats > 0 && hash == lastHash ? repeats + 1 : 1;
            lastHash = hash;
            return repeats <= AllowedRepeats;
        }
    }
}
