/*
 * A string wrapper that holds trimmed, non-blank text and compares and hashes it with ordinal
 * case-insensitive rules.
 */
using System;

namespace ValteMex.Orion.Topology.Framework.Common
{
    public sealed class NString : IEquatable<NString>
    {
        public static NString Create(string input)
        {
            // Returns null, not an instance, for null, empty or whitespace input. For example, "
            // Ab " becomes "Ab" and "   " becomes null.
            return string.IsNullOrWhiteSpace(input) ? null : new NString(input.Trim());
        }

        private NString(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public bool Equals(NString other)
        {
            // "sw1" equals "SW1". A null argument is never equal.
            return other != null
                   && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NString);
        }

        public override int GetHashCode()
        {
            // Hashing must use the same case-insensitive rule as Equals, so that equal values land
            // in the same hash bucket.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
