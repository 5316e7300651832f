/*
 * A mutable record holding three string properties: a device id, an IP address and a cache
 * version.
 */
namespace ValteMex.Orion.Topology.Data.Models.Topology
{
    public sealed class CdpEntry
    {
        public string DeviceId { get; set; }

        public string IpAddress { get; set; }

        public string CacheVersion { get; set; }
    }
}
