/*
 * Represents an IPv4 network as its network address plus CIDR mask, precomputed as unsigned
 * integers for containment checks, equality and hashing. Create is the only way in. It rejects
 * null or non-IPv4 input and masks off host bits, so subnets built from different hosts on the
 * same network are equal.
 */
using System;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class Subnet : IEquatable<Subnet>, IGetHash
    {
        public static Subnet Create(IpAddress ip, CidrMask mask)
        {
            if (ip == null || mask == null)
            {
                return null;
            }

            if (!ip.IsIPv4)
            {
                return null;
            }

            uint integerIp = ip.IPv4Value;
            uint integerMask = mask.GetAsIPAddress().IPv4Value;
            uint integerSubnet = integerIp & integerMask;
            var ipOfSubnet = IpAddress.Create(IpAddressHelper.ConvertLongToIPAddress(integerSubnet));
            return new Subnet(ipOfSubnet, mask, integerSubnet, integerMask);
        }

        /// <summary>
        /// Equals, GetHashCode, ContainsIP and IsZero use these integers, not the IpAddress
        /// objects.
        /// </summary>
        private readonly uint subnet;
        private readonly uint subnetMask;

        private Subnet(IpAddress subnetIp, CidrMask subnetMask, uint subnet, uint mask)
        {
            this.IP = subnetIp;
            this.Mask = subnetMask;
            this.subnet = subnet;
            this.subnetMask = mask;
        }

        public IpAddress IP { get; private set; }
        public CidrMask Mask { get; private set; }

        public bool ContainsIP(IpAddress address)
        {
            uint integerIp = address.IPv4Value;
            return (integerIp & subnetMask) == subnet;
        }

        #region Equality & Hashing
        /// <summary>
        /// Returns true if the mask and subnet are the same. IP is ignored because it is represented by the subnet.
        /// </summary>
        public bool Equals(Subnet other)
        {
            if (other == null)
            {
                return false;
            }

            return subnet == other.subnet && subnetMask == other.subnetMask;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Subnet);
        }

        /// <summary>
        /// If different masks are used then the subnets cannot have the same part (host member) and 
        /// only trailing bits differ. 
        /// XOR([...00000100101], [...101000000000]) = [...101000100101]
        /// </summary>
        public override int GetHashCode()
        {
            return (int)(subnetMask ^ subnet);
        }

        public int GetHash()
        {
            return GetHashCode();
        }
        #endregion

        public override string ToString()
        {
            return String.Format("{0}/{1}", this.IP, this.Mask.GetSubnetPrefixLength());
        }

        public bool IsZero()
        {
            return subnet == 0;
        }
    }
}
