/*
 * Checks layer-3 features and links built from interface addresses and routing tables. The data
 * describe two routers and one host. Features turns that data into providers that name the nodes,
 * load interfaces and routes, and derive subnet gateway and subnet membership from them. Calculate
 * runs next-hop links in the seeded phase and subnet links in a second phase. Links flattens the
 * result into sorted "source>target detail" strings so whole link sets can be compared. Later
 * tests extend the data to check unknown next hops and gateways, loopback next hops and subnet
 * filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Actions.FeatureProviders;
using ValteMex.Orion.Topology.Framework.Actions.L3;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;
using Xunit;
using static ValteMex.Orion.Topology.Framework.Tests.Network;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    public class Layer3Tests
    {
        private static InterfaceAddress Interface(string address, int ifIndex)
        {
            var parts = address.Split('/');
            return InterfaceAddress.Create(Ip(parts[0]), CidrMask.Create(parts[1]), IfIndex.TryCreate(ifIndex).ToMaybe());
        }

        /// <summary>
        /// Splits the target subnet the same way. isLocal marks attached subnets: router 1's
        /// gateway subnets below are exactly its local routes.
        /// </summary>
        private static RouteTableEntry Route(string subnet, string nextHop, int ifIndex, bool isLocal)
        {
            var parts = subnet.Split('/');
            return RouteTableEntry.Create(Subnet.Create(Ip(parts[0]), CidrMask.Create(parts[1])), Ip(nextHop), IfIndex.TryCreate(ifIndex), isLocal);
        }

        /// <summary>
        /// Builds a Subnet by way of a route entry and keeps only its TargetSubnet.
        /// </summary>
        private static Subnet Net(string subnet) => Route(subnet, "0.0.0.0", 0, true).TargetSubnet;

        // r1 joins 10.1.0.0/24 and 10.2.0.0/24, r2 joins 10.2.0.0/24 and 10.3.0.0/24, host 3 sits in 10.1.0.0/24
        private static readonly (int, InterfaceAddress[])[] Interfaces =
        {
            (1, new[] { Interface("10.1.0.1/255.255.255.0", 1), Interface("10.2.0.1/255.255.255.0", 2) }),
            (2, new[] { Interface("10.2.0.2/255.255.255.0", 1), Interface("10.3.0.1/255.255.255.0", 2) }),
            (3, new[] { Interface("10.1.0.50/255.255.255.0", 1) }),
        };

        /// <summary>
        /// Each router has local routes for its two subnets plus one remote route through the other
        /// router. Host 3 has only a default route to r1's 10.1.0.1.
        /// </summary>
        private static readonly (int, RouteTableEntry[])[] Routes =
        {
            (1, new[] { Route("10.1.0.0/255.255.255.0", "10.1.0.1", 1, true), Route("10.2.0.0/255.255.255.0", "10.2.0.1", 2, true), Route("10.3.0.0/255.255.255.0", "10.2.0.2", 2, false) }),
            (2, new[] { Route("10.2.0.0/255.255.255.0", "10.2.0.2", 1, true), Route("10.3.0.0/255.255.255.0", "10.3.0.1", 2, true), Route("10.1.0.0/255.255.255.0", "10.2.0.1", 1, false) }),
            (3, new[] { Route("0.0.0.0/0.0.0.0", "10.1.0.1", 1, false) }),
        };

        /// <summary>
        /// Nodes below 3 are named rN and the rest hostN, so node 4 becomes host4. The gateway and
        /// membership providers take no data of their own and derive their features from each
        /// node's routes and interfaces.
        /// </summary>
        private static IFeatureProvider[] Features((int, InterfaceAddress[])[] interfaces, (int, RouteTableEntry[])[] routes)
        {
            return new[]
            {
                SysNameFeatureProvider.CreateByNodeID(new[] { 1, 2, 3, 4 }, Id, n => Sysname.TryCreate(n < 3 ? "r" + n : "host" + n)),
                InterfaceAddressListFeatureProvider.CreateByNodeIdFeature(interfaces, it => Id(it.Item1), it => InterfaceAddressList.FromRange<InterfaceAddressList>(it.Item2)),
                RouteTableEntryListFeatureProvider.CreateByNodeIdFeature(routes, it => Id(it.Item1), it => RouteTableEntryList.FromRange<RouteTableEntryList>(it.Item2)),
                SubnetGatewayFeatureProvider.CreateFromRouteTableEntryList(),
                SubnetMembershipFeatureProvider.CreateFromInterfaceAddressList(),
            };
        }

        /// <summary>
        /// Next-hop links are added to the phase that Seed builds, and subnet links to a separate
        /// phase numbered 2. Both phases go to Run over the same factory.
        /// </summary>
        private static List<INode> Calculate(ILinkProvider nextHops, ILinkProvider subnets, IFeatureProvider[] features, params int[] seeds)
        {
            var factory = new NodeFactory();
            var routing = Seed(factory, seeds);
            routing.AddDirectLinkProviders(nextHops);
            var subnetPhase = TopologyPhase.Create("subnets", 2);
            subnetPhase.AddDirectLinkProviders(subnets);
            return Run(factory, new[] { routing, subnetPhase }, features);
        }

        /// <summary>
        /// Each link prints as source name, target name and detail; the target is found by
        /// TargetNodeId among the returned nodes, and Single throws if it is not there. Sorting
        /// makes the comparison independent of node and link order.
        /// </summary>
        private static string[] Links<TLink>(List<INode> nodes, Func<TLink, object> detail) where TLink : ILinkTo
        {
            return nodes.SelectMany(node => node.GetLinksOfType<TLink>().Select(it =>
                node.Name() + ">" + nodes.Single(n => n.Id == it.TargetNodeId).Name() + " " + detail(it))).OrderBy(it => it).ToArray();
        }

        [Fact]
        public void Layer3Features_ComeFromInterfacesAndRoutes()
        {
            var byIp = new IFeatureProvider[]
            {
                IpAddressListFeatureProvider.CreateByNodeId(new[] { (1, "192.0.2.1") }, it => Id(it.Item1), it => Ip(it.Item2)),
                InterfaceAddressListFeatureProvider.CreateByIpAddressFeature(Interfaces.Take(1), it => Ip("192.0.2.1"), it => InterfaceAddressList.FromRange<InterfaceAddressList>(it.Item2)),
                RouteTableEntryListFeatureProvider.CreateByIpAddressFeature(Routes.Take(1), it => Ip("192.0.2.1"), it => RouteTableEntryList.FromRange<RouteTableEntryList>(it.Item2)),
                SubnetGatewayFeatureProvider.CreateFromRouteTableEntryList(),
                SubnetMembershipFeatureProvider.CreateFromInterfaceAddressList(),
            };

            foreach (var features in new[] { byIp, Features(Interfaces, Routes) })
            {
                var factory = new NodeFactory();
                var router = Run(factory, Seed(factory, 1), features).Single();
                Assert.Equal(2, router.Feature<InterfaceAddressList>().Count);
                Assert.Equal(3, router.Feature<RouteTableEntryList>().Count);
                Assert.Equal(new[] { "10.1.0.0/24", "10.2.0.0/24" }, router.Feature<SubnetGateway>().Texts());
                Assert.Equal(new[] { "10.1.0.0/24", "10.2.0.0/24" }, router.Feature<SubnetMembership>().Texts());
            }
            // An empty route list, gateway and membership each render as an empty string.
            Assert.Equal("", new RouteTableEntryList().ToString() + new SubnetGateway() + new SubnetMembership());
        }

        [Fact]
        public void Layer3Links_FollowNextHopsAndJoinSubnetMembersToTheirGateway()
        {
            // Unknown next hops may not be created here, so only the three seeded nodes take part.
            var nodes = Calculate(Layer3NextHopLinkProvider.Create(false), Layer3SubnetLinkProvider.Create(), Features(Interfaces, Routes), 1, 2, 3);

            Assert.Equal(new[] { "host3>r1 0.0.0.0/0", "r1>r2 10.3.0.0/24", "r2>r1 10.1.0.0/24" }, Links<Layer3NextHopLinkTo>(nodes, it => it.TargetSubnet));
            Assert.Equal(new[] { "r1>host3 0.0.0.0/0", "r1>r2 10.1.0.0/24", "r2>r1 10.3.0.0/24" }, Links<Layer3NextHopFromLinkTo>(nodes, it => it.TargetSubnet));
            Assert.Equal(new[] { "host3>r1 10.1.0.0/24", "r1>host3 10.1.0.0/24", "r1>r2 10.2.0.0/24", "r2>r1 10.2.0.0/24" }, Links<Layer3SubnetLinkTo>(nodes, it => it.Subnet));
            Assert.Equal(new[] { "host3>r1 ", "r1>host3 ", "r1>r2 ", "r2>r1 " }, Links<Layer3DirectLinkTo>(nodes, it => ""));
        }

        [Fact]
        public void Layer3Providers_CreateUnknownNextHopsAndGatewaysOnlyWhenAllowed()
        {
            var interfaces = Interfaces.Append((4, new[] { Interface("10.5.0.7/255.255.255.0", 1) })).ToArray();
            var routes = Routes.Select(it => it.Item1 == 2 ? (2, it.Item2.Append(Route("10.4.0.0/255.255.255.0", "10.3.0.9", 2, false)).ToArray()) : it).ToArray();

            var allowed = Calculate(Layer3NextHopLinkProvider.Create(true), Layer3SubnetLinkProvider.Create(), Features(interfaces, routes), 1, 2, 3, 4);
            Assert.Equal(6, allowed.Count);
            Assert.Equal(new[] { "10.3.0.9" }, allowed.Single(it => it.Name() == null && it.Ips().Any()).Ips());
            var gateway = allowed.Single(it => it.HasFeature(NodeFeatures.SubnetGateway) && it.Name() == null);
            Assert.Equal(new[] { "10.5.0.0/24" }, gateway.Feature<SubnetGateway>().Texts());
            Assert.Equal(new[] { gateway.Id }, allowed.Named("host4").LinkedTo<Layer3SubnetLinkTo>());

            // With next-hop creation off and the subnet provider's second argument false, neither
            // extra node is made and host4 has no subnet link.
            var refused = Calculate(Layer3NextHopLinkProvider.Create(false), Layer3SubnetLinkProvider.Create(it => true, false), Features(interfaces, routes), 1, 2, 3, 4);
            Assert.Equal(4, refused.Count);
            Assert.Empty(refused.Named("host4").LinkedTo<Layer3SubnetLinkTo>());
        }

        [Fact]
        public void Layer3Links_IgnoreLoopbackNextHopsAndFilteredSubnetsAndPreferTheNextHopRouter()
        {
            var interfaces = Interfaces.Select(it => it.Item1 == 1 ? (1, it.Item2.Append(Interface("127.0.0.1/255.0.0.0", 9)).ToArray()) : it)
                .Append((4, new[] { Interface("10.2.0.50/255.255.255.0", 1) })).ToArray();
            var routes = Routes.Select(it => it.Item1 == 2 ? (2, it.Item2.Append(Route("10.9.0.0/255.255.255.0", "127.0.0.1", 1, false)).ToArray()) : it).ToArray();
            var onlyTransit = new Func<Subnet, bool>(it => it.Equals(Net("10.2.0.0/255.255.255.0")));

            var nodes = Calculate(Layer3NextHopLinkProvider.Create(false), Layer3SubnetLinkProvider.Create(onlyTransit, true), Features(interfaces, routes), 2, 1, 3, 4);

            // The route whose next hop is the loopback address yields no next-hop link.
            Assert.DoesNotContain(nodes.Named("r2").GetLinksOfType<Layer3NextHopLinkTo>(), it => it.TargetSubnet.IsEqual(Net("10.9.0.0/255.255.255.0")));
            Assert.Equal(new[] { "host4>r1 10.2.0.0/24", "r1>host4 10.2.0.0/24", "r1>r2 10.2.0.0/24", "r2>r1 10.2.0.0/24" }, Links<Layer3SubnetLinkTo>(nodes, it => it.Subnet));

            // Dropping the non-local routes removes every next hop, and host4 is then linked to r2
            // instead of r1. The gateway host4 gets therefore depends on the next-hop routes.
            var localRoutesOnly = Routes.Select(it => (it.Item1, it.Item2.Where(route => route.IsLocal).ToArray())).ToArray();
            var withoutNextHops = Calculate(Layer3NextHopLinkProvider.Create(false), Layer3SubnetLinkProvider.Create(onlyTransit, true), Features(interfaces, localRoutesOnly), 2, 1, 3, 4);
            Assert.Equal(new[] { withoutNextHops.Named("r2").Id }, withoutNextHops.Named("host4").LinkedTo<Layer3SubnetLinkTo>());
        }
    }
}
