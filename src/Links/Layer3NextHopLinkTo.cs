/*
 * Describes a layer 3 next-hop link made of a source node, a target node, a source interface index
 * and a target subnet. Subnet and interface index are required. Inverting gives a
 * Layer3NextHopFromLinkTo with the nodes swapped, which keeps the subnet and drops the interface
 * index. Equality compares both nodes in order, the interface index and the subnet.
 */
using System;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Links
{
    public sealed class Layer3NextHopLinkTo : ILayer3LinkTo, IEquatable<Layer3NextHopLinkTo>
    {
        public Layer3NextHopLinkTo(NID sourceNodeId, NID targetNodeId, Subnet subnet, IfIndex ifIndex)
        {
            // Both checks run before assignment, so GetHashCode can read SourceIfIndex.Value
            // without a null test.
            ParameterCheck.IsNotNull(subnet, "subnet");
            ParameterCheck.IsNotNull(ifIndex, "ifIndex");

            SourceNodeId = sourceNodeId;
            TargetNodeId = targetNodeId;
            TargetSubnet = subnet;
            SourceIfIndex = ifIndex;
        }

        public IfIndex SourceIfIndex { get; private set; }

        public Subnet TargetSubnet { get; private set; }

        public bool Equals(ILinkTo other)
        {
            return Equals(other as Layer3NextHopLinkTo);
        }

        public NID SourceNodeId { get; private set; }

        public NID TargetNodeId { get; private set; }

        public string Generator
        {
            get
            {
                return "Layer3NextHop";
            }
        }

        public ILinkTo Copy()
        {
            // Properties are set only in the constructor, so returning this is enough for a copy.
            return this;
        }

        public Maybe<ILinkTo> CreateInverted()
        {
            // The inverse keeps the subnet but has no field for the interface index.
            return Maybe.Some<ILinkTo>(new Layer3NextHopFromLinkTo(TargetNodeId, SourceNodeId, TargetSubnet));
        }

        public bool Equals(Layer3NextHopLinkTo other)
        {
            if (other == null)
            {
                return false;
            }

            return SourceNodeId.Equals(other.SourceNodeId)
                   && TargetNodeId.Equals(other.TargetNodeId)
                   && SourceIfIndex.IsEqual(other.SourceIfIndex)
                   && TargetSubnet.IsEqual(other.TargetSubnet);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Layer3NextHopLinkTo);
        }

        public override int GetHashCode()
        {
            // Mixes the target node hash with the interface index shifted 16 bits, and leaves out
            // the source node and the subnet. For ifIndex 3 the shifted part is 196608, which is
            // then XORed with the target hash.
            return TargetNodeId.GetHashCode() ^ (SourceIfIndex.Value << 16);
        }

        public override string ToString()
        {
            return string.Format("From {0} IfIndex: {1} to {2} Subnet: {3}", SourceNodeId, SourceIfIndex, TargetNodeId, TargetSubnet);
        }
    }
}
