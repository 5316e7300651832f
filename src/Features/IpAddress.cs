/*
 * Wraps an IPv4 or IPv6 address as an immutable value with equality and hashing, built from text
 * by TryCreate or from an IPAddress by Create. An IPv4 address is kept as one uint in host byte
 * order, and the ipv6 field is left null. An IPv6 address is kept as the IPAddress itself. Members
 * first branch on that null to pick the representation. ToString and ToIP turn the IPv4 number
 * back into network order before handing it to IPAddress.
 */
using System;
using System.Net;
using System.Net.Sockets;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class IpAddress : IEquatable<IpAddress>, IGetHash
    {
        private readonly IPAddress ipv6; // IPv4 addresses are represented by null here instead of IPAddress to save memory and GC overhead
        private readonly uint ipv4;

        internal uint IPv4Value
        {
            get { return ipv4; }
        }

        /// <summary>
        /// Returns null instead of throwing for null, empty or unparsable text; the parsing itself
        /// is left to IpAddressHelper.
        /// </summary>
        public static IpAddress TryCreate(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            var ip = IpAddressHelper.TryParseIpAddress(value);

            return null != ip ? new IpAddress(ip) : null;
        }

        public static IpAddress Create(IPAddress value)
        {
            return new IpAddress(value);
        }

        private IpAddress(IPAddress value)
        {
            if (value.AddressFamily == AddressFamily.InterNetwork)
            {
                ipv6 = null;
                // Address yields the bytes in network order. Converting to host order lets
                // bitmasks such as the loopback test read the first octet from the top byte.
                ipv4 = (uint)IPAddress.NetworkToHostOrder((int)value.Address);
            }
            else
            {
                ipv6 = value;
                ipv4 = 0;
            }
        }

        public bool Equals(IpAddress other)
        {
            if (null == other)
            {
                return false;
            }

            // An IPv4 value and an IPv6 value never compare equal, even when one is the
            // IPv4-mapped IPv6 form of the other.
            if (IsIPv4 != other.IsIPv4)
            {
                return false;
            }

            return IsIPv4 ? ipv4 == other.ipv4 : this.ipv6.Equals(other.ipv6);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as IpAddress);
        }

        public override int GetHashCode()
        {
            // For IPv4 the 32-bit value is its own hash, so equal addresses always hash equally.
            return IsIPv4 ? unchecked((int)ipv4) : this.ipv6.GetHashCode();
        }

        public int GetHash()
        {
            return this.GetHashCode();
        }

        public override string ToString()
        {
            if (IsIPv6)
            {
                return ipv6.ToString();
            }

            unchecked
            {
                uint value = (uint)IPAddress.HostToNetworkOrder((int)ipv4);
                return new IPAddress(value).ToString();
            }
        }

        public IPAddress ToIP()
        {
            if (IsIPv6)
            {
                return ipv6;
            }

            unchecked
            {
                uint value = (uint)IPAddress.HostToNetworkOrder((int)ipv4);
                return new IPAddress(value);
            }
        }

        public bool IsIPv6
        {
            get { return ipv6 != null; }
        }

        public bool IsIPv4
        {
            get { return ipv6 == null; }
        }

        public bool IsLoopback()
        {
            if (IsIPv4)
            {
                return (ipv4 & 0xFF000000) == 0x7F000000;
            }

            return IPAddress.IsLoopback(ipv6);
        }

        public bool IsEmpty()
        {
            if (IsIPv4)
            {
                return ipv4 == 0;
            }

            return this.ipv6.Equals(IPAddress.IPv6Any);
        }
    }
}
