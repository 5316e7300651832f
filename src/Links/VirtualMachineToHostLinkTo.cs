/*
 * Models the link from a virtual machine back to its host, the mirror of
 * VirtualHostToMachineLinkTo. It holds the same readonly pair of ids, uses the same equality and
 * hash over both ids in order, and Copy returns the instance itself. CreateInverted builds the
 * host-to-machine type with the ids swapped.
 */
using System;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Links
{
    public sealed class VirtualMachineToHostLinkTo : ILinkTo, IEquatable<VirtualMachineToHostLinkTo>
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
				return "VirtualMachineToHostLinkTo";
			}
		}

        public VirtualMachineToHostLinkTo(NID sourceId, NID targetId)
        {
            this.sourceId = sourceId;
            this.targetId = targetId;
        }

        public bool Equals(ILinkTo other)
        {
            // Only another VirtualMachineToHostLinkTo can match. A host-to-machine link with the
            // same ids casts to null and compares false.
            return this.Equals(other as VirtualMachineToHostLinkTo);
        }

        public ILinkTo Copy()
        {
            return this;
        }

        public Maybe<ILinkTo> CreateInverted()
        {
            return Maybe.Some<ILinkTo>(new VirtualHostToMachineLinkTo(targetId, sourceId));
        }

        #region IEquatable<VirtualMachineToHostLinkTo>

        public bool Equals(VirtualMachineToHostLinkTo other)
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
            return this.Equals(obj as VirtualMachineToHostLinkTo);
        }

        public override int GetHashCode()
        {
            // Example: a source hash of 5 and a target hash of 1 give 5 ^ 65536 = 65541.
            return sourceId.GetHashCode() ^ (targetId.GetHashCode() << 16);
        }

        public override string ToString()
        {
            return "Src: " + this.SourceNodeId + " Target: " + this.TargetNodeId;
        }
    }
}
