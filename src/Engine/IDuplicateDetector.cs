/*
 * A contract that returns, as a Maybe, the id of the node that a tested node duplicates, and that
 * takes nodes through Actualize.
 */
using ValteMex.Orion.Topology.Framework.Common;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public interface IDuplicateDetector
    {
        Maybe<NID> DetectDuplicate(INode testedNode);

        void Actualize(INode node);
    }
}
