using System.Linq;
using ValteMex.Orion.Topology.Data.Models.Topology;
using ValteMex.Orion.Topology.Framework.Actions.FeatureProviders;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using Xunit;
using static ValteMex.Orion.Topology.Framework.Tests.Network;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    public class CdpFeatureTests
    {
        /// <summary>
        /// CdpEntryItem.Create can return null, and those results are dropped so the list holds
        /// only usable entries; the "broken" entry without an IP address must not appear in the
        /// texts below
        /// </summary>
        private static CdpEntryItemList Entries(params CdpEntry[] entries)
        {
            return CdpEntryItemList.FromRange<CdpEntryItemList>(entries.Select(CdpEntryItem.Create).Where(it => it != null));
        }

        [Fact]
        public void CdpFeatures_NameSeedsAndKeepTheirNeighbourEntries()
        {
            var factory = new NodeFactory();
            var neighbours = Entries(new CdpEntry { DeviceId = "r1.corp", IpAddress = "10.0.0.9", CacheVersion = "IOS 15" },
                new CdpEntry { DeviceId = "sw9.corp", IpAddress = "10.0.0.8" }, new CdpEntry { DeviceId = "broken", IpAddress = null });
            var providers = new IFeatureProvider[]
            {
                IpAddressListFeatureProvider.CreateByNodeId(new[] { (1, "10.0.0.1") }, it => Id(it.Item1), it => Ip(it.Item2)),
                CdpDeviceIDFeatureProvider.CreateByIpAddress(new[] { ("10.0.0.1", "sw1.corp") }, it => Ip(it.Item1), it => CdpDeviceID.TryCreate(it.Item2)),
                CdpDeviceIDFeatureProvider.CreateBySysname(new[] { ("sw1.corp", "sw1"), ("sw2.corp", "sw2") }, it => CdpDeviceID.TryCreate(it.Item1), it => Sysname.TryCreate(it.Item2)),
                CdpDeviceIDFeatureProvider.CreateByNodeID(new[] { (2, "sw2.corp") }, it => Id(it.Item1), it => CdpDeviceID.TryCreate(it.Item2)),
                CdpEntryItemListFeatureProvider.CreateByNodeIdFeature(new[] { ("10.0.0.1", neighbours) }, it => Ip(it.Item1), it => it.Item2),
            };

            // node 1 gets its name by chaining IP, then CDP device, then sysname; node 2 goes from
            // node ID to device to sysname
            var nodes = Run(factory, Seed(factory, 1, 2), providers);

            Assert.Equal("sw1", nodes.WithId(1).Name());
            Assert.Equal(new[] { "sw1.corp" }, nodes.WithId(1).Feature<CdpDeviceIDList>().Texts());
            // an entry without CacheVersion still renders, with an empty description after the
            // trailing space
            Assert.Equal(new[] { "DeviceId: r1.corp IpAddress: 10.0.0.9 System Description: IOS 15", "DeviceId: sw9.corp IpAddress: 10.0.0.8 System Description: " },
                nodes.WithId(1).Feature<CdpEntryItemList>().Texts());
            // a second pass over the same node adds nothing, so the provider must report no change
            Assert.False(providers[4].AddFeatures(nodes.WithId(1)));
            Assert.Equal("sw2", nodes.WithId(2).Name());
        }

        [Fact]
        public void CdpDeviceIdProviders_ResolveBothWaysAndKeepFirstMappingOfNodeId()
        {
            var factory = new NodeFactory();
            // two device IDs map to the same sysname, and both must land in the node's list
            var bySysname = CdpDeviceIDFeatureProvider.CreateBySysname(new[] { ("sw1.corp", "sw1"), ("sw1.lab", "sw1") },
                it => CdpDeviceID.TryCreate(it.Item1), it => Sysname.TryCreate(it.Item2));
            var named = factory.NewNode(Sysname.TryCreate("sw1"));
            Assert.True(bySysname.AddFeatures(named));
            Assert.Equal(new[] { "sw1.corp", "sw1.lab" }, named.Feature<CdpDeviceIDList>().Texts());
            Assert.False(bySysname.AddFeatures(named));

            var byIp = CdpDeviceIDFeatureProvider.CreateByIpAddress(new[] { ("10.0.0.1", "sw1.corp"), ("10.0.0.2", "sw1.corp") },
                it => Ip(it.Item1), it => CdpDeviceID.TryCreate(it.Item2));
            // the lookup ignores case, so "SW1.CORP" matches "sw1.corp" and gains both addresses
            // mapped to it
            var device = factory.NewNode(CdpDeviceIDList.FromItem<CdpDeviceIDList>(CdpDeviceID.TryCreate("SW1.CORP")));
            Assert.True(byIp.AddFeatures(device));
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, device.Ips());

            // conflicting rows for node 1: only the first is kept, and a second pass reports no
            // change
            var byNodeId = CdpDeviceIDFeatureProvider.CreateByNodeID(new[] { (1, "first"), (1, "second") }, it => Id(it.Item1), it => CdpDeviceID.TryCreate(it.Item2));
            var seeded = factory.NewNode(Id(1));
            Assert.True(byNodeId.AddFeatures(seeded));
            Assert.False(byNodeId.AddFeatures(seeded));
            Assert.Equal(new[] { "first" }, seeded.Feature<CdpDeviceIDList>().Texts());
        }
    }
}
