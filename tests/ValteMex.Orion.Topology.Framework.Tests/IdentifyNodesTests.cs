/*
 * Checks the providers that identify nodes: how IP, MAC and sysname features are filled by node
 * ID, by MAC-to-IP pairs and by IP lookups, and what AddFeatures reports. The first test runs a
 * chain through Run, where a feature one provider adds becomes the key another provider looks up.
 * The other tests call AddFeatures on single nodes. They pin first-wins handling of conflicting
 * rows, direction flags on MAC-to-IP pairs, case handling of names, and the length validators of
 * name-like features.
 */
using System.Linq;
using ValteMex.Orion.Topology.Framework.Actions.FeatureProviders;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using Xunit;
using static ValteMex.Orion.Topology.Framework.Tests.Network;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    public class IdentifyNodesTests
    {
        [Fact]
        public void IdentifyNodes_FillsAddressesAndNamesOfSeededNodes()
        {
            var factory = new NodeFactory();
            // MACs are written in colon and dash notation. They must parse to the same value as
            // plain hex, because node 2's own MAC is given as 00000c000002 and is matched against
            // this row.
            var arp = new[] { ("00:00:0c:00:00:01", "10.0.0.1"), ("00-00-0c-00-00-02", "10.0.0.2") };
            var providers = new IFeatureProvider[]
            {
                IpAddressListFeatureProvider.CreateByNodeId(new[] { (1, "10.0.0.1") }, it => Id(it.Item1), it => Ip(it.Item2)),
                MacAddressFeatureProvider.CreateByNodeId(new[] { (2, "00000c000002") }, it => Id(it.Item1), it => Mac(it.Item2)),
                IpAddressListFeatureProvider.CreateByMac(arp, it => Mac(it.Item1), it => Ip(it.Item2), true, true),
                new NamedProxyFeatureProvider(SysNameFeatureProvider.CreateByIpAddress(new[] { ("10.0.0.1", "sw1") },
                    it => Ip(it.Item1), it => Sysname.TryCreate(it.Item2)), "sysname by ip"),
                SysNameFeatureProvider.CreateByNodeID(new[] { (2, "sw2") }, it => Id(it.Item1), it => Sysname.TryCreate(it.Item2)),
            };

            var nodes = Run(factory, Seed(factory, 1, 2), providers);

            Assert.Equal(new[] { "10.0.0.1" }, nodes.Named("sw1").Ips());
            // MACs are stored as twelve upper-case hex digits whatever notation they were written
            // in.
            Assert.Equal(new[] { "00000C000001" }, nodes.Named("sw1").Feature<MacAddressList>().Texts());
            Assert.Equal(new[] { "10.0.0.2" }, nodes.Named("sw2").Ips());
        }

        [Fact]
        public void IpAddressListByMac_AddsEachDirectionOnlyWhenAllowed()
        {
            var arp = new[] { ("000000000001", "10.0.0.1"), ("000000000002", "10.0.0.2") };
            foreach (var (ipToMac, macToIp) in new[] { (true, false), (false, true) })
            {
                var node = new NodeFactory().Create();
                node.Feature<IpAddressList>().Add(Ip("10.0.0.1"));
                node.Feature<MacAddressList>().Add(Mac("000000000002"));

                var changed = IpAddressListFeatureProvider.CreateByMac(arp, it => Mac(it.Item1), it => Ip(it.Item2), ipToMac, macToIp).AddFeatures(node);

                Assert.True(changed);
                Assert.Equal(ipToMac, node.Feature<MacAddressList>().Contains(Mac("000000000001")));
                Assert.Equal(macToIp, node.Feature<IpAddressList>().Contains(Ip("10.0.0.2")));
            }
        }

        [Fact]
        public void SysnameProviders_KeepFirstOfConflictingMappingsAndLearnAddressesOfTheName()
        {
            var factory = new NodeFactory();
            // ID 1 is mapped twice and the first row wins. A node whose ID has no row gets
            // nothing, and AddFeatures returns false.
            var byNodeId = SysNameFeatureProvider.CreateByNodeID(new[] { (1, "first"), (1, "second") }, it => Id(it.Item1), it => Sysname.TryCreate(it.Item2));
            var seeded = factory.NewNode(Id(1));
            Assert.True(byNodeId.AddFeatures(seeded));
            Assert.Equal("first", seeded.Name());
            Assert.False(byNodeId.AddFeatures(factory.NewNode(Id(2))));

            // Two IPs map to sw1 and one to r1. A node named SW1 learns both sw1 addresses, which
            // shows the name lookup ignores case. The node keeps its own spelling, and a second
            // call adds nothing, so it returns false.
            var byIp = SysNameFeatureProvider.CreateByIpAddress(new[] { ("10.0.0.1", "sw1"), ("10.0.0.2", "sw1"), ("10.0.0.3", "r1") },
                it => Ip(it.Item1), it => Sysname.TryCreate(it.Item2));
            var named = factory.NewNode(Sysname.TryCreate("SW1"));
            Assert.True(byIp.AddFeatures(named));
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2" }, named.Ips());
            Assert.Equal("SW1", named.Name());
            Assert.False(byIp.AddFeatures(named));
        }

        [Fact]
        public void GenericFeatureProvider_TakesFirstFeatureOfTheNodeAndIgnoresConflictingMapping()
        {
            var items = new[] { ("10.0.0.1", "a.corp"), ("10.0.0.1", "b.corp"), ("10.0.0.2", "c.corp"), (null, "d.corp") };
            var provider = GenericFeatureProvider.CreateByIpAddressToOneFeature(items, it => Ip(it.Item1), it => DomainName.Create(it.Item2));
            var node = new NodeFactory().Create();
            node.Feature<IpAddressList>().Add(Ip("10.0.0.2"));
            node.Feature<IpAddressList>().Add(Ip("10.0.0.1"));

            Assert.True(provider.AddFeatures(node));
            Assert.Equal("c.corp", node.Feature<DomainName>().ToString());
            Assert.False(provider.AddFeatures(node));

            var other = new NodeFactory().Create();
            other.Feature<IpAddressList>().Add(Ip("10.0.0.1"));
            provider.AddFeatures(other);
            Assert.Equal("a.corp", other.Feature<DomainName>().ToString());
        }

        [Fact]
        public void LengthValidators_RefuseShortOrMissingNames()
        {
            // A length validator returns null below the limit and the value itself otherwise. "
            // sw1 " fails a limit of 4, so its spaces are not counted. "core" passes at exactly 4,
            // so the limit is inclusive. A null input yields null. SysDescription's empty
            // validator accepts "IOS", and a name of only spaces is not created at all.
            Assert.Null(Sysname.CreateValidatorByLength(4).Check(Sysname.TryCreate(" sw1 ")));
            Assert.Equal("core", Sysname.CreateValidatorByLength(4).Check(Sysname.TryCreate("core")).ToString());
            Assert.Null(Sysname.CreateValidatorByLength(1).Check(null));
            Assert.Null(CdpDeviceID.CreateValidatorByLength(4).Check(CdpDeviceID.TryCreate("sw1")));
            Assert.NotNull(CdpDeviceID.CreateValidatorByLength(3).Check(CdpDeviceID.TryCreate("sw1")));
            Assert.Null(SysDescription.CreateValidatorByLength(10).Check(SysDescription.TryCreate("IOS")));
            Assert.NotNull(SysDescription.CreateEmptyValidator().Check(SysDescription.TryCreate("IOS")));
            Assert.Null(Sysname.TryCreate("   "));
        }
    }
}
