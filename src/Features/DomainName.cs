/*
 * Wraps an NString as a node feature whose equality, hash and text all come from that value;
 * Create returns null when NString.Create gives null for the input.
 */
using System;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class DomainName : IFeature, IEquatable<DomainName>, IGetHash
    {
        /// <summary>
        /// Equality, hashing and ToString all read this private field, and it is never null because
        /// Create filters that case.
        /// </summary>
        private readonly NString Value;

        public static DomainName Create(string input)
        {
            var v = NString.Create(input);

            return v == null
                ? null
                : new DomainName(v);
        }

        private DomainName(NString value)
        {
            Value = value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public int GetHash()
        {
            return GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DomainName);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public bool Equals(DomainName other)
        {
            return other != null
                   && Value.Equals(other.Value);
        }

        public int FeatureID
        {
            get { return 10; }
        }
    }
}
