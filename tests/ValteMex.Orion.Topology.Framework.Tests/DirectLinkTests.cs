using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Data.Models.Topology;
using ValteMex.Orion.Topology.Framework.Actions.DuplicateDetectors;
using ValteMex.Orion.Topology.Framework.Actions.FeatureProviders;
using ValteMex.Orion.Topology.Framework.Actions.LinkProviders;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;
using Xunit;
using static ValteMex.Orion.Topology.Framework.Tests.Network;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    public class DirectLinkTests
    {
        // switch n is "swn" with 10.0.0.n, MAC n, bridge 8000 n and CDP device swn.corp
        private static readonly int[] Switches = { 1, 2, 3 };
        private static Sysname Name(int n) => Sysname.TryCreate("sw" + n);
        private static IpAddress SwitchIp(int n) => Ip("10.0.0." + n);
        /// <summary>
        /// twelve hex digits, so n = 2 gives MAC 000000000002 and bridge 8000000000000002
        /// </summary>
        private static MacAddress SwitchMac(int n) => Mac(n.ToString("x12"));
        private static StpBridgeID Bridge(int n) => StpBridgeID.Create("8000" + n.ToString("x12"));
        private static CdpDeviceID Device(int n) => CdpDeviceID.TryCreate("sw" + n + ".corp");

        /// <summary>
        /// only node IDs 1 to 3 get these features, so a node created for any other n stays
        /// nameless
        /// </summary>
        private static IEnumerable<IFeatureProvider> SwitchFeatures()
        {
            yield return SysNameFeatureProvider.CreateByNodeID(Switches, Id, Name);
            yield return IpAddressListFeatureProvider.CreateByNodeId(Switches, Id, SwitchIp);
            yield return MacAddressFeatureProvider.CreateByNodeId(Switches, Id, SwitchMac);
            yield return StpBridgeIdFeatureProvider.CreateByNodeId(Switches, Id, Bridge);
            yield return CdpDeviceIDFeatureProvider.CreateByNodeID(Switches, Id, Device);
        }

        // each provider names switch n as the neighbour of sw1
        private static readonly Dictionary<string, Func<bool, NodeFactory, int, ILinkProvider>> Providers = new Dictionary<string, Func<bool, NodeFactory, int, ILinkProvider>>
        {
            { "cdp by NodeID", (create, factory, n) => CdpDirectLinkProvider.CreateByNodeId("cdp", create, factory, new[] { n }, it => Device(1), Id) },
            { "cdp by Sysname", (create, factory, n) => CdpDirectLinkProvider.CreateBySysname("cdp", create, factory, new[] { n }, it => Device(1), Name) },
            { "cdp by device", (create, factory, n) => CdpDirectLinkProvider.CreateByCdpDeviceID("cdp", create, factory, new[] { n }, it => Device(1), Device) },
            { "cdp by IP", (create, factory, n) => CdpDirectLinkProvider.CreateByIpAddress("cdp", create, factory, new[] { n }, SwitchIp, it => Device(1)) },
            { "stp by MAC", (create, factory, n) => StpDirectLinkProvider.CreateByMac("stp", create, factory, new[] { n }, it => Bridge(1), SwitchMac) },
            { "stp by bridge", (create, factory, n) => StpDirectLinkProvider.CreateByBridgeId("stp", create, factory, new[] { n }, it => Bridge(1), Bridge) },
            { "sysname by NodeID", (create, factory, n) => SysnameDirectLinkProvider.CreateByNodeId("names", create, factory, new[] { n }, it => Name(1), Id) },
            { "sysname by IP", (create, factory, n) => SysnameDirectLinkProvider.CreateByIpAddress("names", create, factory, new[] { n }, it => Name(1), SwitchIp) },
            { "ip by NodeID", (create, factory, n) => IpAddressDirectLinkProvider.CreateByNodeId("ips", create, factory, new[] { n }, it => Id(1), SwitchIp) },
            { "named proxy", (create, factory, n) => new NamedProxyLinkProvider("proxy", SysnameDirectLinkProvider.CreateByNodeId("names", create, factory, new[] { n }, it => Name(1), Id)) },
        };

        /// <summary>
        /// each call uses its own factory, so runs share no nodes; the sysname detector folds a
        /// created node into a seeded one of the same name
        /// </summary>
        private static List<INode> Calculate(Func<bool, NodeFactory, int, ILinkProvider> provider, bool create, int neighbour,
            IEnumerable<IFeatureProvider> features, params int[] seeds)
        {
            var factory = new NodeFactory();
            var phase = Seed(factory, seeds);
            phase.AddDirectLinkProviders(provider(create, factory, neighbour));
            return Run(factory, phase, features, new SysnameDuplicateDetector());
        }

        private static void AssertLinked(INode first, INode second, string message)
        {
            // the link must show on both ends and exactly once on each
            Assert.True(first.LinkedTo<Layer2DirectLinkTo>().SequenceEqual(new[] { second.Id }), message);
            Assert.True(second.LinkedTo<Layer2DirectLinkTo>().SequenceEqual(new[] { first.Id }), message);
        }

        [Fact]
        public void DirectLinkProviders_LinkNamedNeighboursAndCreateThemFromEitherSideOnlyWhenAllowed()
        {
            foreach (var provider in Providers)
            {
                // with creation off and all three switches seeded, only sw1 and sw2 are linked,
                // and sw3 keeps no link
                var existing = Calculate(provider.Value, false, 2, SwitchFeatures(), 1, 2, 3);
                AssertLinked(existing.WithId(1), existing.WithId(2), provider.Key);
                Assert.Empty(existing.WithId(3).LinkedTo<Layer2DirectLinkTo>());

                // seeding only sw2 must still produce sw1, so creation works from either end of
                // the link
                foreach (var seed in new[] { 1, 2 })
                {
                    var created = Calculate(provider.Value, true, 2, SwitchFeatures(), seed);
                    Assert.True(created.Count == 2, provider.Key + " from " + seed);
                    AssertLinked(created[0], created[1], provider.Key + " from " + seed);

                    // with creation off, a lone seed stays alone and unlinked because the missing
                    // end is never made
                    Assert.True(Calculate(provider.Value, false, 2, SwitchFeatures(), seed).Single().LinkedTo<Layer2DirectLinkTo>().Length == 0, provider.Key);
                }
            }
        }

        [Fact]
        public void DirectLinkProviders_MergeACreatedNeighbourThatTurnsOutToBeAKnownNode()
        {
            // switch 99 is only another name of sw2
            var aliases = new[]
            {
                SysNameFeatureProvider.CreateByNodeID(new[] { 99 }, Id, it => Name(2)),
                GenericFeatureProvider.CreateByIpAddressToOneFeature(new[] { 99 }, SwitchIp, it => Name(2)),
                IpAddressListFeatureProvider.CreateByMac(new[] { 99 }, SwitchMac, SwitchIp, true, true),
                StpBridgeIdFeatureProvider.CreateByMacAddress(new[] { 99 }, SwitchMac, Bridge),
                CdpDeviceIDFeatureProvider.CreateByIpAddress(new[] { 99 }, SwitchIp, Device),
            };
            // skipped because its neighbour key is sw99, and none of the aliases starts from that
            // sysname
            foreach (var provider in Providers.Where(it => it.Key != "cdp by Sysname"))
            {
                var nodes = Calculate(provider.Value, true, 99, SwitchFeatures().Concat(aliases), 1, 2);

                // two nodes means the created neighbour was merged rather than kept beside sw2
                Assert.True(nodes.Count == 2, provider.Key);
                AssertLinked(nodes.WithId(1), nodes.WithId(2), provider.Key);
            }
        }

        [Fact]
        public void DirectLinkProviders_CreateEveryNeighbourOfOneNode()
        {
            // these IDs are outside Switches, so the created nodes carry only the MAC they were
            // found by
            var neighbours = new[] { 11, 12, 13, 14, 15 };
            var factory = new NodeFactory();
            var phase = Seed(factory, 1);
            phase.AddDirectLinkProviders(StpDirectLinkProvider.CreateByMac("stp", true, factory, neighbours, it => Bridge(1), SwitchMac));

            // no duplicate detector runs here, so all five created nodes must survive as separate
            // neighbours
            var nodes = Run(factory, phase, SwitchFeatures());

            Assert.Equal(neighbours.Select(SwitchMac).Texts(), nodes.Where(it => it.Name() == null).SelectMany(it => it.Feature<MacAddressList>()).Texts());
            Assert.Equal(5, nodes.Named("sw1").LinkedTo<Layer2DirectLinkTo>().Length);
        }

        [Fact]
        public void CdpDirectLinkByIp_NamesCreatedNeighboursFromTheCdpEntries()
        {
            var entries = new[] { ("r7.corp", "10.0.0.7", "IOS 15"), ("sw8.corp", "10.0.0.8", "NX-OS") }
                .Select(it => CdpEntryItem.Create(new CdpEntry { DeviceId = it.Item1, IpAddress = it.Item2, CacheVersion = it.Item3 }));
            var factory = new NodeFactory();
            var phase = Seed(factory, 1);
            phase.AddDirectLinkProviders(CdpDirectLinkProvider.CreateByIpAddress("cdp", true, factory,
                new[] { ("10.0.0.7", "sw1.corp"), ("10.0.0.1", "sw8.corp") }, it => Ip(it.Item1), it => CdpDeviceID.TryCreate(it.Item2)));
            // the CDP table belongs to sw1 and supplies the name and description of each created
            // neighbour
            var cdpTable = CdpEntryItemListFeatureProvider.CreateByNodeIdFeature(new[] { 1 }, SwitchIp, it => CdpEntryItemList.FromRange<CdpEntryItemList>(entries));

            var nodes = Run(factory, phase, SwitchFeatures().Append(cdpTable));

            // the node created by IP takes its name and description from the CDP entry with that
            // address
            Assert.Equal(new[] { "10.0.0.7" }, nodes.Named("r7.corp").Ips());
            Assert.Equal("IOS 15", nodes.Named("r7.corp").Feature<SysDescription>().ToString());
            Assert.Equal(new[] { "sw8.corp" }, nodes.Named("sw8.corp").Feature<CdpDeviceIDList>().Texts());
            Assert.Equal("NX-OS", nodes.Named("sw8.corp").Feature<SysDescription>().ToString());
            Assert.Equal(2, nodes.Named("sw1").LinkedTo<Layer2DirectLinkTo>().Length);
        }
    }
}
