/*
 * Pairs an IP address with a CIDR mask and an optional interface index, and can derive the Subnet
 * they describe. Create returns null if the IP or mask is missing and turns a null index into
 * Maybe.None, so every field used by Equals is set.
 */
using System;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class InterfaceAddress : IEquatable<InterfaceAddress>, IGetHash
    {
        private readonly IpAddress ip;
        public IpAddress IP { get { return ip; } }

        private readonly CidrMask mask;
        public CidrMask Mask { get { return mask; } }

        private readonly Maybe<IfIndex> ifIndex;
        public Maybe<IfIndex> IfIndex { get { return ifIndex; } }

        public static InterfaceAddress Create(IpAddress ip, CidrMask mask, Maybe<IfIndex> index)
        {
            return ip == null || mask == null
                ? null
                : new InterfaceAddress(ip, mask, index ?? ValteMex.Orion.Topology.Framework.Common.Maybe.None<IfIndex>());
        }

        private InterfaceAddress(IpAddress ip, CidrMask mask, Maybe<IfIndex> index)
        {
            this.ip = ip;
            this.mask = mask;
            this.ifIndex = index;
        }

        public bool Equals(InterfaceAddress other)
        {
            if (other == null)
            {
                return false;
            }

            // An address with an index never equals one without; when both have one, the indexes
            // must match before IP and mask are compared.
            if (this.IfIndex.HasValue != other.IfIndex.HasValue)
            {
                return false;
            }
            if (this.IfIndex.HasValue && !this.IfIndex.Value.IsEqual(other.IfIndex.Value))
            {
                return false;
            }


            return IP.IsEqual(other.IP)
                   && Mask.IsEqual(other.Mask);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as InterfaceAddress);
        }

        public override int GetHashCode()
        {
            // Hashing only the IP keeps equal objects hashing alike; the same IP with different
            // masks or indexes collides but stays unequal.
            return IP.GetHashCode();
        }

        public int GetHash()
        {
            return GetHashCode();
        }

        public Subnet GetSubnet()
        {
            return Subnet.Create(IP, Mask);
        }

        public override string ToString()
        {
            // A missing index formats as empty text: with prefix 24 and index 5 the text ends "/24
            // on 5", and without an index it ends "/24 on ".
            return string.Format("{0}/{1} on {2}", IP.ToString(), Mask.GetSubnetPrefixLength(), IfIndex.GetValueOrDefault(null));
        }
    }
}
