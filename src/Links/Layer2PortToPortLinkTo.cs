/*
 * Describes a layer 2 link between specific ports on two nodes. Its generator name defaults to
 * "Layer2PortToPortLinkTo" but can be set by the caller, and both ports are required. Inverting
 * swaps nodes and ports together and keeps the generator. Equality compares the nodes in order
 * plus both ports through IsEqual, and ignores the generator.
 */
using System;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Links
{
    public sealed class Layer2PortToPortLinkTo : ILayer2LinkTo, IEquatable<Layer2PortToPortLinkTo>
    {
        public NID SourceNodeId { get; private set; }

        public NID TargetNodeId { get; private set; }

        public Layer2PortInfo SourcePort { get; private set; }

        public Layer2PortInfo TargetPort { get; private set; }

        public string Generator { get; private set; }

        public Layer2PortToPortLinkTo(NID sourceId, NID targetId, Layer2PortInfo sourcePort, Layer2PortInfo targetPort)
            : this(sourceId, targetId, sourcePort, targetPort, "Layer2PortToPortLinkTo")
        {
        }

        /// <summary>
        /// Only the ports are checked; the node IDs and the generator are stored as given.
        /// </summary>
        public Layer2PortToPortLinkTo(NID sourceId, NID targetId, Layer2PortInfo sourcePort, Layer2PortInfo targetPort, string generator)
        {
            ParameterCheck.IsNotNull(sourcePort, "sourcePort");
            ParameterCheck.IsNotNull(targetPort, "targetPort");

            SourceNodeId = sourceId;
            TargetNodeId = targetId;

            SourcePort = sourcePort;
            TargetPort = targetPort;

            Generator = generator;
        }

        public ILinkTo Copy()
        {
            // Properties are set only in the constructor, so the instance itself serves as the
            // copy.
            return this;
        }

        public Maybe<ILinkTo> CreateInverted()
        {
            // The ports swap along with the nodes, so each port stays with its own node.
            return Maybe.Some<ILinkTo>(new Layer2PortToPortLinkTo(TargetNodeId, SourceNodeId, TargetPort, SourcePort, Generator));
        }

        public bool Equals(ILinkTo other)
        {
            return Equals(other as Layer2PortToPortLinkTo);
        }
        
        public bool Equals(Layer2PortToPortLinkTo other)
        {
            if (other == null)
            {
                return false;
            }
            
            return SourceNodeId.Equals(other.SourceNodeId)
                   && TargetNodeId.Equals(other.TargetNodeId)
                   && SourcePort.IsEqual(other.SourcePort)
                   && TargetPort.IsEqual(other.TargetPort);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Layer2PortToPortLinkTo);
        }

        public override int GetHashCode()
        {
            // Only the node IDs feed the hash, with the target shifted 16 bits so direction
            // usually matters. Ports are left out, so links that differ only in their ports share
            // a hash.
            return SourceNodeId.GetHashCode() ^ (TargetNodeId.GetHashCode() << 16);
        }

        public override string ToString()
        {
            return string.Format("Src: {0} Port: {1} Dest: {2} Port {3}", SourceNodeId, SourcePort, TargetNodeId, TargetPort);
        }
    }
}
