/*
 * Represents a port number from 0 through 65535 as an immutable value compared by number.
 * Instances come only from TryCreate, which returns null for non-integer text or an out-of-range
 * number. For 0 through 1023 it hands out shared cached instances.
 */
using System;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class PortID : IEquatable<PortID>, IGetHash
    {
        private const int MaxPortNumber = 65535;
        private const int BasicPortCount = 1024;
        /// <summary>
        /// Filled once by the static constructor; the index equals the port number, so
        /// BasicPorts[80] holds port 80.
        /// </summary>
        private static readonly PortID[] BasicPorts;
        private readonly ushort value;    

        static PortID()
        {
            BasicPorts = new PortID[BasicPortCount];
            for (int i = 0; i < BasicPortCount; i++)
            {
                BasicPorts[i] = new PortID((ushort)i);
            }
        }

        public static PortID TryCreate(string portID)
        {
            int result;
            // TryParse fails on null or non-numeric text, giving null; "-1" parses but is then
            // rejected by the range check.
            if (Int32.TryParse(portID, out result))
            {
                return TryCreate(result);
            }

            return null;
        }

        public static PortID TryCreate(int portID)
        {
            if (portID < 0 || portID > MaxPortNumber)
            {
                return null;
            }

            // Ports below 1024 return the cached object, so two calls for 80 yield the same
            // reference, while 5000 yields a new object each call; == is not overloaded, so
            // compare with Equals.
            if (portID < BasicPorts.Length)
            {
                return BasicPorts[portID];
            }

            return new PortID((ushort)portID);
        }

        private PortID(ushort value)
        {
            this.value = value;
        }

        public int Value
        {
            get { return value; }
        }

        /// <summary>
        /// Same number as Value typed as ushort; the range check in TryCreate means the ushort cast
        /// never truncates.
        /// </summary>
        internal ushort ValueLimited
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

        public bool Equals(PortID other)
        {
            if (other == null)
            {
                return false;
            }

            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PortID);
        }
        #endregion

        public override string ToString()
        {
            return value.ToString();
        }
    }

}
