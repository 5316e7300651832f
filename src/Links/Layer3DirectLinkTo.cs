/*
 * Describes a direct layer 3 link between two nodes, with no interface or subnet details. It is
 * immutable, its generator name is "Layer3", and it inverts to the same type with the nodes
 * swapped. Equality needs both node IDs to match in order.
 */
using System;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Links
{
    public sealed class Layer3DirectLinkTo : ILayer3LinkTo, IEquatable<Layer3DirectLinkTo>
    {
        public Layer3DirectLinkTo(NID sourceNodeId, NID targetNodeId)
        {
            SourceNodeId = sourceNodeId;
            TargetNodeId = targetNodeId;
        }

        public bool Equals(ILinkTo other)
        {
            return Equals(other as Layer3DirectLinkTo);
        }

        public NID SourceNodeId { get; private set; }

        public NID TargetNodeId { get; private set; }

        public string Generator
        {
            get
            {
                return "Layer3";
            }
        }

        public ILinkTo Copy()
        {
            // Properties are set only in the constructor, so returning this is enough for a copy.
            return this;
        }

        public Maybe<ILinkTo> CreateInverted()
        {
            return Maybe.Some<ILinkTo>(new Layer3DirectLinkTo(TargetNodeId, SourceNodeId));
        }

        public bool Equals(Layer3DirectLinkTo other)
        {
            if (other == null)
            {
                return false;
            }

            return SourceNodeId.Equals(other.SourceNodeId) && TargetNodeId.Equals(other.TargetNodeId);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Layer3DirectLinkTo);
        }

        public override int GetHashCode()
        {
            // Shifting the target hash by 16 bits makes the node order count, so A to B and B to A
            // usually hash differently, in line with the ordered Equals.
            return SourceNodeId.GetHashCode() ^ (TargetNodeId.GetHashCode() << 16);
        }

        public override string ToString()
        {
            return string.Format("Layer3 {0} to {1}", SourceNodeId, TargetNodeId);
        }
    }
}
