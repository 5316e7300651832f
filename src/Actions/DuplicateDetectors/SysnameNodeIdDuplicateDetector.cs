/*
 * Matches nodes by sysname like the plain sysname detector, but only tests nodes that lack the
 * NodeID feature. Actualize does not check NodeID, so nodes that have it still claim their
 * sysnames and can be returned as the existing match for a later node without one.
 */
using System.Collections.Generic;
using ValteMex.Logging;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.DuplicateDetectors
{
    public sealed class SysnameNodeIdDuplicateDetector : IDuplicateDetector
    {
        private readonly Dictionary<Sysname, NID> nodesBySysname = new Dictionary<Sysname, NID>();

        #region IDuplicateDetector Members

        public Maybe<NID> DetectDuplicate(INode testedNode)
        {
            // A node with a NodeID is never reported as a duplicate here, whatever its sysname.
            if (testedNode.HasFeature(NodeFeatures.NodeID))
                return Maybe.None<NID>();

            Maybe<Sysname> sysname = testedNode.GetFeature<Sysname>(NodeFeatures.Sysname);

            if (sysname.IsNone)
                return Maybe.None<NID>();

            if (nodesBySysname.ContainsKey(sysname.Value))
                return Maybe.Some(nodesBySysname[sysname.Value]);

            return Maybe.None<NID>();
        }

        public void Actualize(INode node)
        {
            Maybe<Sysname> sysname = node.GetFeature<Sysname>(NodeFeatures.Sysname);
            if (sysname.IsNone)
                return;

            // The first node to register a sysname keeps it; registering the same node again
            // changes nothing, and a different node is logged and left out of the map.
            if (nodesBySysname.ContainsKey(sysname.Value))
            {
                if (nodesBySysname[sysname.Value].IsEqual(node.Id))
                    return;

                log.ErrorFormat("Sysname '{0}' already registered for node {1}. Proposed node {2} rejected.", sysname.Value, nodesBySysname[sysname.Value], node.Id);

                return;
            }

            nodesBySysname.Add(sysname.Value, node.Id);
        }
        public override string ToString()
        {
            return "Sysname and NodeId duplicate detector";
        }
        #endregion

        #region Static

        private static readonly Log log = new Log();

        #endregion
    }
}
