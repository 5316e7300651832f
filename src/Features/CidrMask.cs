using System;
using System.Collections;
using System.Linq;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using System.Net;
using System.Net.Sockets;


namespace ValteMex.Orion.Topology.Framework.Features
{
    // CIDR in its original definition does support IPv6;
    // but the input data and actual usage of CIDR in this library is limited to IPv4 only
    public sealed class CidrMask : IEquatable<CidrMask>, IGetHash
    {
        /// <summary>
        /// Integer form of the mask from IpAddressHelper.ConvertIPAddressToLong; it is the only
        /// field read by Equals and GetHashCode.
        /// </summary>
        private readonly uint mask;
        private readonly int maskBitCount;
        private readonly IpAddress maskAsIp;

        public static CidrMask Create(string mask)
        {
            IPAddress maskAsIp;
            if (!IPAddress.TryParse(mask, out maskAsIp))
            {
                return null;
            }
            if (maskAsIp.AddressFamily != AddressFamily.InterNetwork)
            {
                return null;
            }

            // BitArray reads each byte least significant bit first, so every byte is bit-reversed
            // beforehand; the enumeration then runs from the top bit of the first octet to the
            // bottom bit of the last.
            BitArray binary = new BitArray(maskAsIp.GetAddressBytes()
                .Select(SwapBits)
                .ToArray());

            bool pastBitsAreOnes = true;
            foreach (bool bit in binary.Cast<bool>())
            {
                if (pastBitsAreOnes)
                {
                    if (!bit)
                    {
                        pastBitsAreOnes = false;
                    }
                    continue;
                }

                if (bit)
                {
                    return null;
                }
            }

            // After the contiguity check, the number of ones equals the prefix length.
            int totalOnes = binary.Cast<bool>().Count(it => it);
            uint representation = IpAddressHelper.ConvertIPAddressToLong(maskAsIp);
            return new CidrMask(maskAsIp, totalOnes, representation);
        }

        private static byte SwapBits(byte input)
        {
            // Moves bit i to bit 7 - i, so 0x01 becomes 0x80 and 0xF0 becomes 0x0F.
            int a = ((input & 0x01) << 7) |
                        ((input & 0x02) << 5) |
                        ((input & 0x04) << 3) |
                        ((input & 0x08) << 1) |
                        ((input & 0x10) >> 1) |
                        ((input & 0x20) >> 3) |
                        ((input & 0x40) >> 5) |
                        ((input & 0x80) >> 7);

            return (byte)a;
        }

        private CidrMask(IPAddress mask, int totalOnes, uint representation)
        {
            this.maskAsIp = IpAddress.Create(mask);
            this.mask = representation;
            maskBitCount = totalOnes;
        }

        public bool Equals(CidrMask other)
        {
            return other != null
                   && mask == other.mask;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CidrMask);
        }

        public override int GetHashCode()
        {
            return (int)mask;
        }

        public int GetHash()
        {
            return GetHashCode();
        }

        public int GetSubnetPrefixLength()
        {
            return maskBitCount;
        }

        public IpAddress GetAsIPAddress()
        {
            return maskAsIp;
        }

        public override string ToString()
        {
            return maskAsIp.ToString();
        }
    }
}
