/*
 * Parses a 48-bit MAC address from text into a long and offers equality, hashing and tests for
 * special address classes. TryCreate first strips the separators with RemoveInvalidCharacters,
 * then checks with the shared regex that exactly 12 hex characters remain, then converts them with
 * MacStringToLong. Any failing step yields null rather than an exception. Printing reverses this
 * as 12 upper-case hex digits with no separators.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class MacAddress : IEquatable<MacAddress>, IGetHash
    {
        /// <summary>
        /// Holds value 0, which IsEmpty reports as empty and IsSpecial treats as special.
        /// </summary>
        public static readonly MacAddress Empty = new MacAddress(0);

        private const int MacAddressCharCount = 12;
        private static Regex re = new Regex(@"^[0-9A-F]{12}$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly long binaryValue;

        /// <summary>
        /// Keeps letters and digits in order and drops separators such as ':', '-' or '.'. Returns
        /// null as soon as a 13th kept character appears, or when fewer than 12 remain. For example
        /// "00-1a:2B.3c4D5e" becomes "001a2B3c4D5e".
        /// </summary>
        private static string RemoveInvalidCharacters(string value)
        {
            var result = new char[MacAddressCharCount];
            int index = 0;

            foreach (var item in value)
            {
                if (Char.IsLetterOrDigit(item))
                {
                    if (index >= MacAddressCharCount)
                    {
                        return null;
                    }

                    result[index] = item;
                    ++index;
                }
            }

            if (index != MacAddressCharCount)
            {
                return null;
            }

            return new string(result);
        }
        
        public static MacAddress TryCreate(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            string cleanMac = RemoveInvalidCharacters(value);
            if (cleanMac == null || cleanMac.Length != MacAddressCharCount)
            {
                return null;
            }
            
            // The first pass lets through any letter, such as 'G' or non-Latin letters, so only
            // this match guarantees the string is hexadecimal.
            if (re.IsMatch(cleanMac))
            {
                long? binaryValue = MacStringToLong(cleanMac);
                if (binaryValue.HasValue)
                {
                    return new MacAddress(binaryValue.Value);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        private static long? MacStringToLong(string mac)
        {
            long value;

            // Twelve hex digits fill at most 48 bits, so the parsed value always fits a long and
            // stays non-negative.
            if (long.TryParse(
                    mac,
                    NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture,
                    out value))
            {
                return value;
            }
            else
            {
                return null;
            }
        }


        private MacAddress(long binaryValue)
        {
            this.binaryValue = binaryValue;
        }

        public bool IsEmpty()
        {
            return binaryValue == 0L;
        }

        public bool IsBroadcast()
        {
            return binaryValue == 0x0000FFFFFFFFFFFFL;
        }

        public bool IsMulticast()
        {
            // Tests the lowest bit of the first octet, e.g. 01005E000001 is multicast.
            return (binaryValue & 0x010000000000L) != 0L;
        }

        public bool IsLocal()
        {
            // Tests the second-lowest bit of the first octet, e.g. 020000000001 counts as local.
            return (binaryValue & 0x020000000000L) != 0L;
        }

        public bool IsSpecial()
        {
            return this.IsBroadcast() || this.IsMulticast() || this.IsLocal() || this.IsEmpty();
        }

        public bool Equals(MacAddress other)
        {
            if (null == other)
            {
                return false;
            }

            return this.binaryValue == other.binaryValue;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as MacAddress);
        }

        public override int GetHashCode()
        {
            return this.binaryValue.GetHashCode();
        }

        public int GetHash()
        {
            return this.GetHashCode();
        }

        public override string ToString()
        {
            // Zero-padded to 12 digits, so Empty prints as 000000000000.
            return this.binaryValue.ToString("X12", CultureInfo.InvariantCulture);
        }
    }
}
