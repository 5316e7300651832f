/*
 * Runs a small calculation with seeds 1 and 2 in which only node 1 is named sw1. It then checks
 * single, AND and OR acceptors against the two resulting nodes, including the empty combinations.
 */
using System.Linq;
using ValteMex.Orion.Topology.Framework.Actions;
using ValteMex.Orion.Topology.Framework.Actions.FeatureProviders;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using Xunit;
using static ValteMex.Orion.Topology.Framework.Tests.Network;

namespace ValteMex.Orion.Topology.Framework.Tests
{
    public class NewNodeAcceptorTests
    {
        [Fact]
        public void Acceptors_JudgeCalculatedNodesByTheirFeatures()
        {
            var factory = new NodeFactory();
            var names = SysNameFeatureProvider.CreateByNodeID(new[] { (1, "sw1") }, it => Id(it.Item1), it => Sysname.TryCreate(it.Item2));
            var nodes = Run(factory, Seed(factory, 1, 2), new[] { names });
            var named = nodes.WithId(1);
            var unnamed = nodes.WithId(2);
            var hasName = new FeatureBasedNewNodeAcceptor(NodeFeatures.Sysname);
            // No provider here sets a CAM table, so this acceptor rejects both nodes; it serves as
            // the always-false operand.
            var hasCamTable = new FeatureBasedNewNodeAcceptor(NodeFeatures.CamTable);

            Assert.True(new AnyNewNodeAcceptor().Accepts(unnamed));
            Assert.True(hasName.Accepts(named));
            Assert.False(hasName.Accepts(unnamed));
            Assert.True(new LogicalAndNewNodeAcceptor(new INewNodeAcceptor[] { new AnyNewNodeAcceptor(), hasName }).Accepts(named));
            // AND fails as soon as one part rejects, even though hasName accepts.
            Assert.False(new LogicalAndNewNodeAcceptor(new INewNodeAcceptor[] { hasName, hasCamTable }).Accepts(named));
            Assert.True(new LogicalOrNewNodeAcceptor(new INewNodeAcceptor[] { hasCamTable, hasName }).Accepts(named));
            Assert.False(new LogicalOrNewNodeAcceptor(new INewNodeAcceptor[] { hasCamTable, hasName }).Accepts(unnamed));
            // An empty AND accepts any node and an empty OR accepts none, following the usual
            // all/any identities.
            Assert.True(new LogicalAndNewNodeAcceptor(Enumerable.Empty<INewNodeAcceptor>()).Accepts(unnamed));
            Assert.False(new LogicalOrNewNodeAcceptor(Enumerable.Empty<INewNodeAcceptor>()).Accepts(unnamed));
        }
    }
}
