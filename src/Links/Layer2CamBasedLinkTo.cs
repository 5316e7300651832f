/*
 * Describes a layer 2 link found from a CAM table: a source node, a port on it, and the target
 * node's MAC address. Port and MAC are required. Inverting it yields a Layer2CamBasedFromLinkTo
 * with the nodes swapped and without port or MAC. Equality compares all four fields, and the port
 * is compared through IsEqual.
 */
using System;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Links
{
    public sealed class Layer2CamBasedLinkTo : ILayer2LinkTo, IEquatable<Layer2CamBasedLinkTo>
    {
        public NID SourceNodeId { get; private set; }

        public NID TargetNodeId { get; private set; }

        public Layer2PortInfo SourcePort { get; private set; }

        public MacAddress TargetMac { get; private set; }

        public string Generator
        {
            get
            {
                return "Layer2CamBasedLinkTo";
            }
        }

        public Layer2CamBasedLinkTo(NID sourceId, NID targetId, Layer2PortInfo port, MacAddress targetMac)
        {
            // Both checks run before any property is assigned, so an instance never holds a null
            // port or MAC.
            ParameterCheck.IsNotNull(port, "port");
            ParameterCheck.IsNotNull(targetMac, "targetMac");

            SourceNodeId = sourceId;
            TargetNodeId = targetId;

            SourcePort = port;
            TargetMac = targetMac;
        }

        public ILinkTo Copy()
        {
            // Properties are set only in the constructor, so returning this is enough for a copy.
            return this;
        }

        public Maybe<ILinkTo> CreateInverted()
        {
            // The inverse keeps only the node pair, reversed.
            return Maybe.Some<ILinkTo>(new Layer2CamBasedFromLinkTo(TargetNodeId, SourceNodeId));
        }

        public bool Equals(ILinkTo other)
        {
            return Equals(other as Layer2CamBasedLinkTo);
        }

        public bool Equals(Layer2CamBasedLinkTo other)
        {
            if (other == null)
            {
                return false;
            }

            return SourceNodeId.Equals(other.SourceNodeId)
                   && TargetNodeId.Equals(other.TargetNodeId)
                   && TargetMac.Equals(other.TargetMac)
                   && SourcePort.IsEqual(other.SourcePort);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Layer2CamBasedLinkTo);
        }

        public override int GetHashCode()
        {
            // SourcePort is left out of the hash. The target node hash is shifted by 16 bits so
            // that swapping the nodes usually changes the result, and the MAC hash is mixed in
            // with a plain XOR.
            return SourceNodeId.GetHashCode() ^ (TargetNodeId.GetHashCode() << 16) ^ TargetMac.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("From {0} to {1}. Source port {2} to MAC {3}.", SourceNodeId, TargetNodeId, SourcePort, TargetMac);
        }
    }
}
