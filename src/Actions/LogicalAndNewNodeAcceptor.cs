/*
 * Accepts a new node only if every wrapped acceptor accepts it. All stops at the first rejection
 * and returns true when the list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions
{
    public sealed class LogicalAndNewNodeAcceptor : INewNodeAcceptor
    {
        private readonly List<INewNodeAcceptor> acceptors;

        public LogicalAndNewNodeAcceptor(IEnumerable<INewNodeAcceptor> acceptors)
        {
            // The sequence is copied, so later changes to the caller's collection do not affect
            // this acceptor.
            this.acceptors = new List<INewNodeAcceptor>(acceptors);
        }

        public bool Accepts(INode newNode)
        {
            return acceptors.All(it => it.Accepts(newNode));
        }
    }
}
