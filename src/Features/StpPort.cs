/*
 * Splits a 16-bit STP port value into a priority and a port number and keeps them as an immutable
 * pair compared by value.
 */
using System;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class StpPort : IEquatable<StpPort>
    {
        private readonly int priority;
        private readonly int port;

        public int Priority
        {
            get { return priority; }
        }

        public int Port
        {
            get { return port; }
        }

        public static StpPort TryCreate(int stpPort)
        {
            const int stpPortMask16b = 65535;
            // Any bit above the low 16 rejects the value, including every negative number.
            if ((stpPort & ~stpPortMask16b) != 0)
            {
                return null;
            }

            const int priorityMask10b = 64512;
            const int portMask10b = 1023;

            // The upper 6 bits (mask 0xFC00) are the priority, 0 to 63, and the low 10 bits
            // (0x3FF) the port, 0 to 1023. Example: 32769 gives priority 32768 >> 10 = 32 and port
            // 1.
            int priority = (stpPort & priorityMask10b) >> 10;
            int port = (stpPort & portMask10b);
            return new StpPort(priority, port);
        }

        private StpPort(int priority, int port)
        {
            this.priority = priority;
            this.port = port;
        }

        #region Comparison & hashing

        public bool Equals(StpPort other)
        {
            if (other == null)
            {
                return false;
            }

            return port == other.port && priority == other.priority;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as StpPort);
        }

        public override int GetHashCode()
        {
            // Reassembles the original 16-bit value, so distinct priority/port pairs never
            // collide: priority 32, port 1 hashes to 32769.
            return port | (priority << 10);
        }
        #endregion

        public override string ToString()
        {
            return String.Format("Port: {0} Priority: {1}", port, priority);
        }
    }
}
