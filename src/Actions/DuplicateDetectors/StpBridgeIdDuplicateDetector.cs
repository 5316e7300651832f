/*
 * Maps STP bridge IDs to the node that first registered them, and finds an already stored node
 * that shares a bridge ID with a tested node. Both methods key the dictionary by the
 * CreateFrom7Bytes form of each bridge ID, so lookups only match while they apply the same
 * conversion. Nodes without the StpBridgeID feature are neither matched nor registered.
 */
using System.Collections.Generic;
using System.Linq;

using ValteMex.Logging;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Logging;

namespace ValteMex.Orion.Topology.Framework.Actions.DuplicateDetectors
{
    public sealed class StpBridgeIdDuplicateDetector : IDuplicateDetector
    {
        /// <summary>
        /// Holds each converted bridge ID with the node that first registered it; entries are only
        /// added here, never replaced or removed.
        /// </summary>
        private readonly Dictionary<StpBridgeID, NID> nodesByBridgeId = new Dictionary<StpBridgeID, NID>();
        private static readonly Log log = new Log();

        #region IDuplicateDetector Members

        public Maybe<NID> DetectDuplicate(INode testedNode)
        {
            Maybe<StpBridgeIDList> feature = testedNode.GetFeature<StpBridgeIDList>(NodeFeatures.StpBridgeID);

            if (feature.IsNone)
                return Maybe.None<NID>();

            // Every converted ID is looked up and the distinct owners are collected; for example,
            // two IDs owned by two different nodes give a set of two.
            IReadOnlySet<NID> duplicateNodes = nodesByBridgeId.GetDistinctValuesForKeys(
                feature.Value.Select(it => it.CreateFrom7Bytes()));

            if (duplicateNodes.Count == 0)
                return Maybe.None<NID>();

            if (duplicateNodes.Count > 1)
            {
                log.ErrorFormat("Found more than 1 existing node matching tested node.");
                log.Info("Found nodes:");
                LogHelper.WriteSequence(duplicateNodes, log.Info);
                log.Info("via following IP addresses:");
                LogHelper.WriteSequence(feature.Value, log.Info);
            }

            // When there are several owners, the conflict is logged and only the first node in the
            // set is returned.
            return duplicateNodes.First().ToMaybe();
        }

        public void Actualize(INode node)
        {
            Maybe<StpBridgeIDList> feature = node.GetFeature<StpBridgeIDList>(NodeFeatures.StpBridgeID);
            if (feature.IsNone)
                return;

            foreach (StpBridgeID stpBridgeID in feature.Value)
            {
                var convertedBridgeId = stpBridgeID.CreateFrom7Bytes();
                // A bridge ID that another node already owns stays with its first owner, and the
                // proposed node gets only its unclaimed IDs.
                if (nodesByBridgeId.ContainsKey(convertedBridgeId))
                {
                    if (nodesByBridgeId[convertedBridgeId].IsEqual(node.Id))
                        continue;

                    log.ErrorFormat("StpBridgeID '{0}' already registered for node {1}. Proposed node {2} rejected.", stpBridgeID, nodesByBridgeId[convertedBridgeId], node.Id);

                    continue;
                }

                nodesByBridgeId.Add(convertedBridgeId, node.Id);
            }
        }
        public override string ToString()
        {
            return "StpBridgeIdDuplicateDetector";
        }
        #endregion
    }
}
