/*
 * Wraps an NString as an interface name whose equality, hash and text are taken from it; TryCreate
 * returns null whenever NString.Create does.
 */
using System;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class IfName : IEquatable<IfName>, IGetHash
    {
        private readonly NString Value;

        public static IfName TryCreate(string input)
        {
            var v = NString.Create(input);

            return v == null 
                ? null 
                : new IfName(v);
        }

        private IfName(NString value)
        {
            Value = value;
        }

        public override int GetHashCode()
        {
            // Equal names give equal hashes, since both Equals and GetHashCode defer to the same
            // NString.
            return Value.GetHashCode();
        }

        public int GetHash()
        {
            return GetHashCode();
        }

        /// <summary>
        /// Value is never null here, because TryCreate only constructs an instance from a non-null
        /// NString.
        /// </summary>
        public bool Equals(IfName other)
        {
            return other != null
                   && Value.Equals(other.Value);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IfName);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

}
