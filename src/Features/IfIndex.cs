/*
 * Represents a non-negative interface index as an immutable value compared and hashed by its
 * integer. Values 0 through 1023 come from a table filled once in the static constructor, so
 * TryCreate returns the same instance each time for them. Larger values get a new instance per
 * call.
 */
using System;

using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class IfIndex : IEquatable<IfIndex>, IGetHash
    {
        // 1024 should be enough to hold most commonly used indexes
        // index of each item in the array should be the same as the value of the IfIndex at that index
        // exmaple: BasicIfIndexes[543].Value == 543
        const int BasicIfIndexesCount = 1024;
        private static readonly IfIndex[] BasicIfIndexes;

        static IfIndex()
        {
            BasicIfIndexes = new IfIndex[BasicIfIndexesCount];
            for (int i = 0; i < BasicIfIndexesCount; i++)
            {
                BasicIfIndexes[i] = new IfIndex(i);
            }
        }

        public static IfIndex TryCreate(string ifIndex)
        {
            int i;
            // Text that int.TryParse rejects gives null, and parsed negatives are rejected by the
            // integer overload.
            return int.TryParse(ifIndex, out i)
                ? TryCreate(i)
                : null;
        }

        public static IfIndex TryCreate(int ifIndex)
        {
            if (ifIndex < 0)
            {
                return null;
            }

            // Relies on each table position matching its stored value: TryCreate(543) returns
            // BasicIfIndexes[543], while TryCreate(2000) allocates a new instance.
            if (ifIndex < BasicIfIndexes.Length)
            {
                return BasicIfIndexes[ifIndex];
            }

            return new IfIndex(ifIndex);
        }

        private readonly int value;
        public int Value { get { return value; } }

        private IfIndex(int value)
        {
            this.value = value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public int GetHash()
        {
            return GetHashCode();
        }

        /// <summary>
        /// Compares values rather than references, since indexes from 1024 up are distinct
        /// instances even when equal.
        /// </summary>
        public bool Equals(IfIndex other)
        {
            return other != null
                   && Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IfIndex);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

}
