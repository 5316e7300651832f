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
    /// <summary>
    /// This "duplicate detector" will detect and actualize nodes based on its IP addresses.
    /// It can detect duplicities only for nodes with NodeID feature.
    /// </summary>
    public sealed class IpAddressNodeIdDuplicateDetector : IDuplicateDetector
    {
        /// <summary>
        /// Each IP belongs to exactly one node. The first node registered with an IP keeps it.
        /// </summary>
        private readonly Dictionary<IpAddress, NID> nodesByIp;

        public IpAddressNodeIdDuplicateDetector()
        {
            nodesByIp = new Dictionary<IpAddress, NID>();
        }

        private static readonly Log log = new Log();

        #region IDuplicateDetector Members

        /// <summary>
        /// Detect node that has already been stored.
        /// </summary>
        /// <param name="testedNode">
        /// Tested node.
        /// </param>
        /// <returns>
        /// Returns <see cref="Maybe{NID}" /> with value of the duplicating node.
        /// </returns>
        public Maybe<NID> DetectDuplicate(INode testedNode)
        {
            // A node that has the NodeID feature always gets None here. Only nodes without it are
            // matched by IP.
            if (testedNode.HasFeature(NodeFeatures.NodeID))
                return Maybe.None<NID>();

            // Requires the IpAddressList feature, since .Value is read unconditionally.
            IpAddressList ips = testedNode.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
            IReadOnlySet<NID> duplicateNodes = nodesByIp.GetDistinctValuesForKeys(ips);

            if (duplicateNodes.Count == 0)
                return Maybe.None<NID>();

            // With several candidates only whichever the set yields first is returned. The rest
            // are logged.
            if (duplicateNodes.Count > 1)
            {
                log.ErrorFormat("Found more than 1 existing node matching tested node.");
                log.Info("Found nodes:");
                LogHelper.WriteSequence(duplicateNodes, log.Info);
                log.Info("via following IP addresses:");
                LogHelper.WriteSequence(ips, log.Info);
            }

            return duplicateNodes.First().ToMaybe();
        }

        /// <summary>
        /// Update duplicate detector with the provided node.
        /// </summary>
        /// <remarks>
        /// If node is considered duplit, the duplicate store would remain unchanged.
        /// </remarks>
        /// <param name="node">
        /// Node to update duplicate store with.
        /// </param>
        public void Actualize(INode node)
        {
            // Actualize does not look at NodeID, so nodes with or without it both fill the map.
            IpAddressList ipAddresses = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;

            foreach (IpAddress ipAddress in ipAddresses)
            {
                // An IP owned by another node keeps its first owner and is reported at warning
                // level. The remaining IPs of this node are still registered.
                if (nodesByIp.ContainsKey(ipAddress))
                {
                    if (nodesByIp[ipAddress].IsEqual(node.Id))
                        continue;

                    log.WarnFormat(
                        "IpAddress '{0}' already registered for node {1}. Proposed node {2} rejected.",                                    
                        ipAddress, 
                        nodesByIp[ipAddress],
                        node.Id);
                    continue;
                }

                nodesByIp.Add(ipAddress, node.Id);
            }
        }

        #endregion

        public override string ToString()
        {
            return "IP address and NodeID duplicate detector";
        }
    }
}
