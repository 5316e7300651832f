/*
 * Wraps a non-negative integer port status as an immutable value compared by number. TryCreate
 * returns null for non-numeric or negative input and reuses cached instances for 0 through 9.
 * Larger values get a new object on each call, so comparisons must go through Equals.
 */
using System;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class PortStatus : IEquatable<PortStatus>, IGetHash
    {
        private const int BasicStatusesCount = 10;
        /// <summary>
        /// The index equals the status value: BasicStatuses[3] holds status 3.
        /// </summary>
        private static readonly PortStatus[] BasicStatuses;
        private readonly int value;

        static PortStatus()
        {
            BasicStatuses = new PortStatus[BasicStatusesCount];
            for (int i = 0; i < BasicStatusesCount; i++)
            {
                BasicStatuses[i] = new PortStatus(i);
            }
        }

        public static PortStatus TryCreate(string status)
        {
            int result;
            // Null or non-numeric text makes TryParse fail and the result null.
            if (Int32.TryParse(status, out result))
            {
                return TryCreate(result);
            }

            return null;
        }

        public static PortStatus TryCreate(int status)
        {
            // Only negatives are rejected; there is no upper bound, so 1000 creates a new
            // instance.
            if (status < 0)
            {
                return null;
            }

            if (status < BasicStatuses.Length)
            {
                return BasicStatuses[status];
            }
            
            return new PortStatus(status);
        }

        private PortStatus(int value)
        {
            this.value = value;
        }

        public int Value
        {
            get { return value; }
        }

        #region Equality & Hashing
        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public int GetHash()
        {
            return GetHashCode();
        }

        public bool Equals(PortStatus other)
        {
            if (other == null) 
            {
                return false;
            }

            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PortStatus);
        }
        #endregion

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
