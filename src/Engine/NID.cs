/*
 * Wraps an int node identifier as a value type whose equality, ordering, hashing and text all come
 * straight from that int. Two NIDs with the same value are therefore interchangeable as dictionary
 * keys and tuple members.
 */
using System;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    public struct NID : IEquatable<NID>, IComparable<NID>
    {
        private readonly int value;

        public NID(int value)
        {
            this.value = value;
        }

        public int Value
        {
            get { return value; }
        }

        public bool Equals(NID other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            // A boxed NID compares by value; any other type, including a boxed int with the same
            // number, is unequal.
            return obj is NID && Equals((NID)obj);
        }

        public override int GetHashCode()
        {
            return value;
        }

        public int CompareTo(NID other)
        {
            return value.CompareTo(other.value);
        }

        public static bool operator ==(NID left, NID right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(NID left, NID right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
