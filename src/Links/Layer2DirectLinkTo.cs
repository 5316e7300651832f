/*
 * Describes a direct layer 2 link between two nodes, with no port details. It is immutable and
 * inverts to another direct link with source and target swapped. Two links are equal only when
 * both node IDs match in the same order.
 */
using System;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Links
{
    public sealed class Layer2DirectLinkTo : ILayer2LinkTo, IEquatable<Layer2DirectLinkTo>
    {
        public NID SourceNodeId { get; private set; }

        public NID TargetNodeId { get; private set; }

        public string Generator
        {
            get
            {
                return "Layer2DirectLinkTo";
            }
        }

        public Layer2DirectLinkTo(NID sourceId, NID targetId)
        {
            SourceNodeId = sourceId;
            TargetNodeId = targetId;
        }

        public ILinkTo Copy()
        {
            // Properties are set only in the constructor, so the instance itself serves as the
            // copy.
            return this;
        }

        public Maybe<ILinkTo> CreateInverted()
        {
            return Maybe.Some<ILinkTo>(new Layer2DirectLinkTo(TargetNodeId, SourceNodeId));
        }

        public bool Equals(ILinkTo other)
        {
            return Equals(other as Layer2DirectLinkTo);
        }
        
        public bool Equals(Layer2DirectLinkTo other)
        {
            if (other == null)
            {
                return false;
            }
            
            return SourceNodeId.Equals(other.SourceNodeId) && TargetNodeId.Equals(other.TargetNodeId);
        }

        public override int GetHashCode()
        {
            // A plain XOR makes the hash symmetric. If the node hashes are 3 and 5, both A to B
            // and B to A hash to 6, while Equals still tells the two directions apart.
            return SourceNodeId.GetHashCode() ^ TargetNodeId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Layer2DirectLinkTo);
        }

        public override string ToString()
        {
            // Output has the form "Src: <source> Target: <target> (Layer2DirectLinkTo)".
            return "Src: " + SourceNodeId + " Target: " + TargetNodeId + " (" + Generator + ")";
        }
    }
}
