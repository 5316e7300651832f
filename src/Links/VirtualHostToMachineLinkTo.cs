/*
 * Models a directed link from a virtual host to a virtual machine, identified only by its two node
 * ids. The ids are readonly, so Copy can return the instance itself. Inverting this link gives the
 * companion VirtualMachineToHostLinkTo with the ids swapped, and inverting that gives a link equal
 * to the original. Equality and hashing use both ids in order.
 */
using System;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

using Maybe = ValteMex.Orion.Topology.Framework.Common.Maybe;

namespace ValteMex.Orion.Topology.Framework.Links
{
    public sealed class VirtualHostToMachineLinkTo : ILinkTo, IEquatable<VirtualHostToMachineLinkTo>
    {
        private readonly NID sourceId;
        private readonly NID targetId;

        public NID SourceNodeId
        {
            get
            {
                return sourceId;
            }
        }

        public NID TargetNodeId
        {
            get
            {
                return targetId;
            }
        }

        public string Generator
        {
            get
            {
                return "VirtualHostToMachineLinkTo";
            }
        }

        public VirtualHostToMachineLinkTo(NID sourceId, NID targetId)
        {
            this.sourceId = sourceId;
            this.targetId = targetId;
        }

        public bool Equals(ILinkTo other)
        {
            return this.Equals(other as VirtualHostToMachineLinkTo);
        }

        public ILinkTo Copy()
        {
            return this;
        }

        public Maybe<ILinkTo> CreateInverted()
        {
            // The inverse is a different type, so it never equals this link, even when its ids
            // match.
            return Maybe.Some<ILinkTo>(new VirtualMachineToHostLinkTo(targetId, sourceId));
        }

        #region IEquatable<VirtualHostToMachineLinkTo>

        public bool Equals(VirtualHostToMachineLinkTo other)
        {
            if (other == null)
            {
                return false;
            }

            return (sourceId.Equals(other.sourceId) && targetId.Equals(other.targetId));
        }

        #endregion

        public override bool Equals(object obj)
        {
            return this.Equals(obj as VirtualHostToMachineLinkTo);
        }

        public override int GetHashCode()
        {
            // The target hash is shifted left 16 bits before the XOR, so swapping the ids usually
            // changes the hash. Bits shifted past 32 are dropped.
            return sourceId.GetHashCode() ^ (targetId.GetHashCode() << 16);
        }

        public override string ToString()
        {
            return "Src: " + this.SourceNodeId + " Target: " + this.TargetNodeId;
        }
    }
}
