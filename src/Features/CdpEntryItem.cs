/*
 * Holds the IP address, device ID and cache version taken from a CdpEntry as an immutable,
 * hashable value. Create returns null unless both the device ID and IP address are present, while
 * CacheVersion may still be null.
 */
using System;

using ValteMex.Orion.Topology.Data.Models.Topology;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class CdpEntryItem : IEquatable<CdpEntryItem>, IGetHash
    {
        public static CdpEntryItem Create(CdpEntry entry)
        {
            if (entry.DeviceId == null || entry.IpAddress == null)
            {
                return null;
            }

            return new CdpEntryItem(entry);
        }

        public String IpAddress { get; private set; }
        public String DeviceId { get; private set; }
        public String CacheVersion { get; private set; }

        private CdpEntryItem(CdpEntry entry)
        {
            IpAddress = entry.IpAddress;
            DeviceId = entry.DeviceId;
            CacheVersion = entry.CacheVersion;
        }

        public bool Equals(CdpEntryItem other)
        {
            if (other == null)
            {
                return false;
            }
            // CacheVersion is compared with the static string.Equals, which treats two nulls as
            // equal and does not dereference a null value.
            return IpAddress.IsEqual(other.IpAddress)
                && DeviceId.IsEqual(other.DeviceId)
                && string.Equals(CacheVersion, other.CacheVersion);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CdpEntryItem);
        }

        public override int GetHashCode()
        {
            // The hash leaves out CacheVersion, so items differing only there share a hash yet
            // compare unequal; both fields used here are non-null because Create requires them.
            return IpAddress.GetHashCode() ^ DeviceId.GetHashCode();
        }

        public int GetHash()
        {
            return GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("DeviceId: {0} IpAddress: {1} System Description: {2}", DeviceId, IpAddress, CacheVersion);
        }
    }
}
