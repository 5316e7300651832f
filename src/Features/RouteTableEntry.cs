/*
 * Models one routing-table row: target subnet, next-hop address, outgoing interface index and a
 * local flag. Entries are built only through Create, which refuses nulls, and cannot change
 * afterwards. Equality and hashing therefore rely on the members being non-null.
 */
using System;
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class RouteTableEntry : IEquatable<RouteTableEntry>, IGetHash
    {
        /// <summary>
        /// Returns null rather than throwing when any reference argument is null; isLocal, a bool,
        /// needs no check.
        /// </summary>
        public static RouteTableEntry Create(Subnet subnet, IpAddress nextHop, IfIndex ifIndex, bool isLocal) 
        {
            if (subnet == null || nextHop == null || ifIndex == null)
            {
                return null;
            }
            return new RouteTableEntry(subnet, nextHop, ifIndex, isLocal);
        }

        /// <summary>
        /// Setters are private and only the constructor assigns them.
        /// </summary>
        public Subnet TargetSubnet { get; private set; }
        public IpAddress NextHop { get; private set; }
        public bool IsLocal { get; private set; }
        public IfIndex OutgoingIfIndex { get; private set; }

        #region Constructor

        private RouteTableEntry(Subnet subnet, IpAddress nextHop, IfIndex ifIndex, bool isLocal) 
        {
            this.TargetSubnet = subnet;
            this.NextHop = nextHop;
            this.OutgoingIfIndex = ifIndex;
            this.IsLocal = isLocal;
        }
        #endregion

        #region Equality & Hashing

        public bool Equals(RouteTableEntry other)
        {
            if (other == null)
            {
                return false;
            }

            // All four members must match; Create guarantees the three references are non-null, so
            // no member null checks are needed.
            return 
                this.TargetSubnet.IsEqual(other.TargetSubnet) &&
                this.NextHop.IsEqual(other.NextHop) &&
                this.OutgoingIfIndex.IsEqual(other.OutgoingIfIndex) &&
                this.IsLocal == other.IsLocal;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RouteTableEntry);
        }

        /// <summary>
        /// HashSet<T> uses GetHashCode() and Equals(). We must make sure that the hash is not 
        /// the same all the time. Otherwise HashSet<T> would work with linked lists instead of hashtables[O(N)].
        /// </summary>
        public override int GetHashCode()
        {
            // Only subnet and interface index feed the hash. Entries that differ just in NextHop
            // or IsLocal collide but stay distinct under Equals. Equal entries always share both
            // parts, so the hash agrees with Equals.
            return TargetSubnet.GetHashCode() ^ OutgoingIfIndex.GetHashCode();
        }

        public int GetHash()
        {
            return GetHashCode();
        }
        #endregion

        #region Formatting
        public override string ToString() 
        {
            return String.Format("Subnet: {0} NextHop: {1} IfIndex: {2} IsLocal: {3}", 
                this.TargetSubnet, this.NextHop, this.OutgoingIfIndex, this.IsLocal);
        }
        #endregion
    }
}
