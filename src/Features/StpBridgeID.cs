/*
 * Represents a Spanning Tree bridge identifier as 16 uppercase hex digits: the first four are the
 * priority part and the remaining twelve a MAC address. Create strips separators, validates and
 * upper-cases the text. The query methods read bits of the MAC part or compare prefixes. The
 * static constructor sets up both the regex and the hex-digit table, and the runtime runs it
 * before any member uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class StpBridgeID : IEquatable<StpBridgeID>, IGetHash
    {
        private static readonly Regex re;

        static StpBridgeID()
        {
            var regexBuilder = new StringBuilder();
            // Exactly 16 hex digits after cleanup; IgnoreCase accepts lowercase, which the
            // constructor then upper-cases.
            regexBuilder.Append("[0-9a-f]{16}"); //full notation
            re = new Regex("^" + regexBuilder.ToString() + "$", RegexOptions.IgnoreCase);
            // Keys are uppercase only; lookups work because the constructor upper-cases Value.
            hexToValue = new Dictionary<char, int>()
            {
                {'0', 0}, {'1', 1}, {'2', 2}, {'3', 3}, 
                {'4', 4}, {'5', 5}, {'6', 6}, {'7', 7}, 
                {'8', 8}, {'9', 9}, {'A', 10}, {'B', 11}, 
                {'C', 12}, {'D', 13}, {'E', 14}, {'F', 15}
            };
        }

        private readonly string Value;

        private static string RemoveInvalidCharacters(string value)
        {
            // Keeps letters and digits and drops separators such as ':', '.' or '-', so
            // "80:00:00:1a:2b:3c:4d:5e" becomes "8000001a2b3c4d5e"; non-hex letters survive here
            // and fail the regex.
            return new string(value.Where(it => Char.IsLetterOrDigit(it)).ToArray());
        }

        public static StpBridgeID Create(string value) 
        {
            if (value == null)
            {
                return null;
            }
            string invalidCharRemoved = RemoveInvalidCharacters(value);
            if (re.IsMatch(invalidCharRemoved))
            {
                return new StpBridgeID(invalidCharRemoved);
            }
            return null;
        }

        private StpBridgeID(string value)
        {
            // Upper-casing makes Equals, the hash and the hexToValue lookups independent of input
            // case.
            this.Value = value.ToUpperInvariant();
        }

        /// <summary>
        /// Returns true if STP bridge ID MAC is '000000000000'
        /// </summary>
        public bool IsEmpty()
        {
            return Value.Skip(4).All(it => it == '0');
        }

        /// <summary>
        /// Returns true if STP bridge ID MAC is 'FFFFFFFFFFFF'
        /// </summary>
        public bool IsBroadcast()
        {
            return Value.Skip(4).All(it => it == 'F');
        }

        public bool IsMulticast()
        {
            // Value[5] is the low hex digit of the MAC's first octet, whose bit 0 is the IEEE
            // group (multicast) bit: a MAC starting 01 gives 1 & 1 = 1, so true.
            int value = hexToValue[Value[5]];
            return (value & 1) == 1;
        }

        public bool IsLocal()
        {
            // Bit 1 of the same digit is the locally administered bit: a MAC starting 02 gives 2 &
            // 2 = 2.
            int value = hexToValue[Value[5]];
            return (value & 2) == 2;
        }

        public bool IsSpecial()
        {
            return this.IsBroadcast() || this.IsMulticast() || this.IsLocal() || this.IsEmpty();
        }

        public StpBridgeID CreateFrom7Bytes()
        {
            // Keeps the first 14 hex digits (7 bytes) and zeroes the last byte: "8000001A2B3C4D5E"
            // becomes "8000001A2B3C4D00". The private constructor is used directly because the
            // text is already validated.
            var value7 = this.Value.Substring(0, 14);
            return new StpBridgeID(value7 + "00");
        }

        public MacAddress GetMac()
        {
            return MacAddress.TryCreate(this.Value.Substring(4));
        }

        private bool EqualsPrefix(StpBridgeID other, int prefixLength)
        {
            var others = other.Value.Take(prefixLength);
            var values = this.Value.Take(prefixLength);
            return others.SequenceEqual(values);
        }

        public bool Equals7Bytes(StpBridgeID other)
        {
            // 14 hex digits are the 7 bytes that CreateFrom7Bytes preserves.
            return this.EqualsPrefix(other, 14);
        }

        public bool Equals(StpBridgeID other)
        {
            if (other == null)
            {
                return false;
            }

            // Ordinal comparison suffices because both values are stored uppercase.
            return other.Value.Equals(this.Value, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as StpBridgeID);
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public int GetHash()
        {
            return GetHashCode();
        }

        public override string ToString()
        {
            return this.Value;
        }

        private static readonly Dictionary<char, int> hexToValue;
    }
}
