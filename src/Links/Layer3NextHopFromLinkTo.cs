/*
 * Records the reverse side of a layer 3 next-hop link. It holds the node pair swapped by
 * Layer3NextHopLinkTo.CreateInverted and the subnet, but no interface index. It requires a subnet
 * and has no inverse of its own. Equality compares both node IDs in order plus the subnet through
 * IsEqual.
 */
using System;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Links
{
    public sealed class Layer3NextHopFromLinkTo : ILayer3LinkTo, IEquatable<Layer3NextHopFromLinkTo>
    {
        public Layer3NextHopFromLinkTo(NID sourceNodeId, NID targetNodeId, Subnet subnet)
        {
            // Only the subnet is checked; the node IDs are stored as given.
            ParameterCheck.IsNotNull(subnet, "subnet");

            SourceNodeId = sourceNodeId;
            TargetNodeId = targetNodeId;
            TargetSubnet = subnet;
        }

        public bool Equals(ILinkTo other)
        {
            return Equals(other as Layer3NextHopFromLinkTo);
        }

        public NID SourceNodeId { get; private set; }

        public NID TargetNodeId { get; private set; }

        public string Generator
        {
            get
            {
                return "Layer3NextHopFrom";
            }
        }

        public Subnet TargetSubnet { get; private set; }

        public ILinkTo Copy()
        {
            // Properties are set only in the constructor, so the instance itself serves as the
            // copy.
            return this;
        }

        public Maybe<ILinkTo> CreateInverted()
        {
            // Has no inverse, so inverting a next-hop link twice does not lead back to a
            // Layer3NextHopLinkTo.
            return Maybe.None<ILinkTo>();
        }

        public bool Equals(Layer3NextHopFromLinkTo other)
        {
            if (other == null)
            {
                return false;
            }

            return SourceNodeId.Equals(other.SourceNodeId) && TargetNodeId.Equals(other.TargetNodeId) && TargetSubnet.IsEqual(other.TargetSubnet);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Layer3NextHopFromLinkTo);
        }

        public override int GetHashCode()
        {
            // The subnet does not feed the hash; only the ordered node pair does.
            return SourceNodeId.GetHashCode() ^ (TargetNodeId.GetHashCode() << 16);
        }

        public override string ToString()
        {
            // Prints the target first. This object is built with swapped nodes, so the text
            // follows the direction of the original next-hop link.
            return string.Format("Target of hop from {0} to {1}.", TargetNodeId, SourceNodeId);
        }
    }
}
