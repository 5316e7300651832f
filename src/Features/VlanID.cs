/*
 * Represents a VLAN number as an immutable object that is compared by its integer value. Values 0
 * to 1023 are built once in the static constructor, and TryCreate hands them out as shared
 * instances. Larger values get a new object on each call. Negative or unparsable input gives null
 * rather than an exception.
 */
using System;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class VlanID : IEquatable<VlanID>, Engine.IGetHash
    {
        /// <summary>
        /// Size of the cache, so the cached range is 0 through 1023.
        /// </summary>
        private const int BasicVlanCount = 1024;

        private static readonly VlanID[] BasicVlans;

        private readonly int value;

        static VlanID()
        {
            BasicVlans = new VlanID[BasicVlanCount];

            for (var i = 0; i < BasicVlanCount; i++)
            {
                BasicVlans[i] = new VlanID(i);
            }
        }

        /// <summary>
        /// Example: "12" parses and returns the cached instance for 12; "abc" returns null, and
        /// "-3" parses but is then rejected by the int overload.
        /// </summary>
        public static VlanID TryCreate(string vlanID)
        {
            int value;

            return int.TryParse(vlanID, out value) ? TryCreate(value) : null;
        }

        public static VlanID TryCreate(int vlanID)
        {
            if (vlanID < 0)
            {
                return null;
            }

            // Example: 100 returns BasicVlans[100], while 4094 falls through and is allocated.
            if (vlanID < BasicVlans.Length)
            {
                return BasicVlans[vlanID];
            }

            return new VlanID(vlanID);
        }

        public int Value
        {
            get
            {
                return value;
            }
        }

        private VlanID(int value)
        {
            this.value = value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        /// <summary>
        /// Exposes the same value-based hash through Engine.IGetHash.
        /// </summary>
        public int GetHash()
        {
            return GetHashCode();
        }

        /// <summary>
        /// Compares by value, so a cached instance and a newly allocated one for the same number
        /// are equal.
        /// </summary>
        public bool Equals(VlanID other)
        {
            if (other == null)
            {
                return false;
            }

            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VlanID);
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
