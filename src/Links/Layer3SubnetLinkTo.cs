/*
 * Represents a layer-3 link between two nodes on one subnet. The constructor fixes the source,
 * target and subnet, and nothing in the class changes them later, so Copy hands back the same
 * instance. CreateInverted builds a new link with the ends swapped and the same subnet, and
 * equality checks both ends in order plus the subnet.
 */
using System;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

using Maybe = ValteMex.Orion.Topology.Framework.Common.Maybe;

namespace ValteMex.Orion.Topology.Framework.Links
{
    public sealed class Layer3SubnetLinkTo : ILayer3LinkTo, IEquatable<Layer3SubnetLinkTo>
    {
        public Layer3SubnetLinkTo(NID sourceId, NID targetId, Subnet subnet)
        {
            // The subnet is checked before any property is set; the two node ids get no check.
            ParameterCheck.IsNotNull(subnet, "subnet");

            SourceNodeId = sourceId;
            TargetNodeId = targetId;
            Subnet = subnet;
        }

        public Subnet Subnet
        {
            get;
            private set;
        }

        public NID SourceNodeId
        {
            get;
            private set;
        }

        public NID TargetNodeId
        {
            get;
            private set;
        }

        public string Generator
        {
            get
            {
                return "Layer3Subnet";
            }
        }

        public bool Equals(ILinkTo other)
        {
            // Any other link type makes the cast yield null, so the result is false.
            return this.Equals(other as Layer3SubnetLinkTo);
        }

        public ILinkTo Copy()
        {
            return this;
        }

        public Maybe<ILinkTo> CreateInverted()
        {
            return Maybe.Some<ILinkTo>(new Layer3SubnetLinkTo(TargetNodeId, SourceNodeId, Subnet));
        }

        #region IEquatable<Layer3SubnetLinkTo>

        public bool Equals(Layer3SubnetLinkTo other)
        {
            if (other == null)
            {
                return false;
            }

            // Direction counts, so a link and its inverse differ unless the source and target are
            // the same id.
            return (SourceNodeId.Equals(other.SourceNodeId) && TargetNodeId.Equals(other.TargetNodeId) && this.Subnet.IsEqual(other.Subnet));
        }

        #endregion



        public override bool Equals(object obj)
        {
            return this.Equals(obj as Layer3SubnetLinkTo);
        }

        public override int GetHashCode()
        {
            // The subnet is left out of the hash, which still fits Equals because equal links have
            // equal ids. Example: id hashes 1 and 2 give 1 ^ 131072 = 131073.
            return SourceNodeId.GetHashCode() ^ (TargetNodeId.GetHashCode() << 16);
        }

        public override string ToString()
        {
            return string.Format("From {0} to {1} on subnet {2}", SourceNodeId, TargetNodeId, this.Subnet);
        }
    }
}
