/*
 * Wraps a MacAddress as a node feature whose equality, hash and text all delegate to that address.
 * Construction goes through the Create factories, which return null instead of throwing when the
 * input cannot be used.
 */
using System;

using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class BaseBridgeAddress : IFeature, IEquatable<BaseBridgeAddress>, IGetHash
    {
        private readonly MacAddress address;

        public static BaseBridgeAddress Create(string value)
        {
            // A string that MacAddress.TryCreate cannot turn into an address gives null here, so
            // callers must check the result.
            var addr = MacAddress.TryCreate(value);
            return addr == null ? null : new BaseBridgeAddress(addr);
        }

        public static BaseBridgeAddress Create(MacAddress address)
        {
            return address == null ? null : new BaseBridgeAddress(address);
        }

        private BaseBridgeAddress(MacAddress address)
        {
            this.address = address;
        }

        public int FeatureID
        {
            get { return NodeFeatures.BaseBridgeAddress; }
        }

        public bool Equals(BaseBridgeAddress other)
        {
            return other != null
                   && address.Equals(other.address);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BaseBridgeAddress);
        }

        public override int GetHashCode()
        {
            return address.GetHashCode();
        }

        /// <summary>
        /// GetHash and GetHashCode return the same value, so both hashing paths agree for equal
        /// addresses.
        /// </summary>
        public int GetHash()
        {
            return GetHashCode();
        }

        public override string ToString()
        {
            return address.ToString();
        }

        public MacAddress ToMAC()
        {
            return address;
        }
    }
}
