/*
 * Records the reverse side of a CAM-based layer 2 link. It is a plain source and target node pair
 * that Layer2CamBasedLinkTo.CreateInverted builds with the nodes swapped. It carries no port or
 * MAC and has no inverse. Equality and hashing use both node IDs in order.
 */
using System;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Links
{
    public sealed class Layer2CamBasedFromLinkTo : ILayer2LinkTo, IEquatable<Layer2CamBasedFromLinkTo>
    {
        public NID SourceNodeId { get; private set; }

        public NID TargetNodeId { get; private set; }

        public string Generator
        {
            get
            {
                return "Layer2CamBasedFromLinkTo";
            }
        }

        public Layer2CamBasedFromLinkTo(NID sourceId, NID targetId)
        {
            SourceNodeId = sourceId;
            TargetNodeId = targetId;
        }

        /// <summary>
        /// All properties are set only in the constructor, so the same instance serves as the copy.
        /// </summary>
        public ILinkTo Copy()
        {
            return this;
        }

        public Maybe<ILinkTo> CreateInverted()
        {
            // Has no inverse, so inverting a CAM-based link and then this one does not lead back
            // to a CAM-based link.
            return Maybe.None<ILinkTo>();
        }

        public bool Equals(ILinkTo other)
        {
            return Equals(other as Layer2CamBasedFromLinkTo);
        }

        public bool Equals(Layer2CamBasedFromLinkTo other)
        {
            if (other == null)
            {
                return false;
            }

            return SourceNodeId.Equals(other.SourceNodeId) && TargetNodeId.Equals(other.TargetNodeId);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Layer2CamBasedFromLinkTo);
        }

        public override int GetHashCode()
        {
            // Shifting the source hash by 16 bits makes the node order count, so A to B usually
            // hashes differently from B to A.
            return TargetNodeId.GetHashCode() ^ (SourceNodeId.GetHashCode() << 16);
        }

        public override string ToString()
        {
            // Prints the target first. This object is built with swapped nodes, so the text names
            // them in the direction of the original CAM-based link.
            return string.Format("Target of CamBased link from {1} to {0}", SourceNodeId, TargetNodeId);
        }
    }
}
