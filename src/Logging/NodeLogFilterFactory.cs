/*
 * Builds named node predicates for log filtering. Each public static method takes the filter's
 * argument text, parses it once and returns a Func<INode, bool> that is evaluated per node. Create
 * registers these methods by name in a case-insensitive dictionary and passes it to
 * BasicLogFilterFactory under the name "Node", with empty feature and link filter tables. Parse
 * failures surface when a filter is built, not when it runs: int.Parse throws FormatException, and
 * unparsable addresses or NodeIDs raise ArgumentException through ThrowIfNull.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Logging
{
    public sealed class NodeLogFilterFactory : BasicLogFilterFactory
    {
        private NodeLogFilterFactory(string uniqueName,
            Dictionary<string, Func<string, Func<INode, bool>>> nodeFilters,
            Dictionary<string, Func<string, Func<IFeature, bool>>> featureFilters,
            Dictionary<string, Func<string, Func<ILinkTo, bool>>> linkFilters)
            : base(uniqueName, nodeFilters, featureFilters, linkFilters)
        {
        }

        /// <summary>
        /// Throws ArgumentException with the given message when input is null. HasAnyIpAddress and
        /// HasAnyNodeID pass a literal null to force the throw.
        /// </summary>
        private static void ThrowIfNull<T>(T input, string message)
            where T : class
        {
            if (null == input)
            {
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Identity helper that gives each lambda an explicit Func&lt;INode, bool&gt; type.
        /// </summary>
        private static Func<INode, bool> MakeFunc(Func<INode, bool> fce)
        {
            return fce;
        }

        /// <summary>
        /// The argument is ignored; the parameter exists only so the method fits the
        /// Func&lt;string, Func&lt;INode, bool&gt;&gt; dictionary signature.
        /// </summary>
        public static Func<INode, bool> None(string empty)
        {
            return LogNodeFilters.NoNode();
        }

        public static Func<INode, bool> Any(string empty)
        {
            return LogNodeFilters.AllNodes();
        }

        public static Func<INode, bool> HasFeature(string featureId)
        {
            int id = int.Parse(featureId);

            return LogNodeFilters.NodeWithFeature(id);
        }

        public static Func<INode, bool> HasAllFeatures(string featureIdList)
        {
            // Splits on ',' or ';' without dropping empty entries. So "3;5" yields [3, 5], but
            // "3,,5" makes int.Parse throw. int.Parse accepts surrounding spaces, as in "3, 5".
            int[] requiredFeatures = featureIdList.Split(new[] { ',', ';' })
                .Select(int.Parse).ToArray();

            return MakeFunc(node => requiredFeatures.All(node.HasFeature));
        }

        public static Func<INode, bool> HasAnyFeatures(string featureIdList)
        {
            int[] requiredFeatures = featureIdList.Split(new[] { ',', ';' })
                .Select(int.Parse).ToArray();

            return MakeFunc(node => requiredFeatures.Any(node.HasFeature));
        }

        public static Func<INode, bool> HasIpAddress(string ipAddress)
        {
            // The address is parsed once here and captured by the predicate. Nodes without the
            // IpAddressList feature never match.
            IpAddress ip = IpAddress.TryCreate(ipAddress);

            ThrowIfNull(ip, string.Format("Cannot parse IP address {0}.", ipAddress));

            return MakeFunc(node =>
                {
                    Maybe<IpAddressList> list = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList);

                    return list.HasValue && list.Value.Contains(ip);
                });
        }

        public static Func<INode, bool> HasAnyIpAddress(string ipAddresses)
        {
            // Select is lazy, so the text is parsed once by Any and again by ToReadOnlySet. The
            // resulting set is what the returned predicate captures.
            IEnumerable<IpAddress> ipAddressList = 
                ipAddresses.Split(new[] { ',', ';' }).Select(IpAddress.TryCreate);

            if (ipAddressList.Any(it => null == it))
            {
                ThrowIfNull<object>(null, string.Format("Cannot parse IP addresses '{0}'.", ipAddresses));
            }

            IReadOnlySet<IpAddress> ipSet = ipAddressList.ToReadOnlySet();

            return MakeFunc(node =>
            {
                Maybe<IpAddressList> list = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList);

                // A node matches when IsIntersection reports that its address list and the set
                // share an address.
                return list.HasValue && list.Value.IsIntersection(ipSet);
            });
        }

        public static Func<INode, bool> HasID(string id)
        {
            // Compared with the node's own Id property, not with the NodeID feature that HasNodeID
            // reads.
            var idValue = new NID(int.Parse(id));

            return MakeFunc(node => node.Id.Equals(idValue));
        }

        public static Func<INode, bool> HasNodeID(string nodeId)
        {
            NodeID id = NodeID.TryCreate(nodeId);

            ThrowIfNull(id, string.Format("Cannot parse NodeID {0}.", nodeId));

            return MakeFunc(node => 
                {
                    Maybe<NodeID> nid = node.GetFeature<NodeID>(NodeFeatures.NodeID);

                    return nid.HasValue && nid.Value.Equals(id);
                });
        }

        public static Func<INode, bool> HasAnyNodeID(string nodeIdList)
        {
            // Same lazy double parse as in HasAnyIpAddress; the captured set is built once per
            // filter.
            var nids = nodeIdList.Split(new[] { ',', ';' }).Select(NodeID.TryCreate);

            if (nids.Any(it => null == it))
            {
                ThrowIfNull<object>(null, string.Format("Cannot parse NodeID list '{0}'.", nodeIdList));
            }

            IReadOnlySet<NodeID> idSet = nids.ToReadOnlySet();

            return MakeFunc(node =>
            {
                Maybe<NodeID> nid = node.GetFeature<NodeID>(NodeFeatures.NodeID);

                return nid.HasValue && idSet.Contains(nid.Value);
            });
        }

        public static ILogFilterFactory Create()
        {
            // OrdinalIgnoreCase lets configuration write "hasipaddress" or "HASIPADDRESS". Adding
            // a filter means adding a method and an entry here.
            var nodeFilters = new Dictionary<string, Func<string, Func<INode, bool>>>(StringComparer.OrdinalIgnoreCase)
                {
                    { "None", None },
                    { "Any", Any },
                    { "HasFeature", HasFeature },
                    { "HasAllFeatures", HasAllFeatures },
                    { "HasAnyFeatures", HasAnyFeatures }, 
                    { "HasIpAddress", HasIpAddress },
                    { "HasAnyIpAddress", HasAnyIpAddress },
                    { "HasID", HasID },
                    { "HasNodeID", HasNodeID },
                    { "HasAnyNodeID", HasAnyNodeID }
                };

            return new NodeLogFilterFactory("Node", nodeFilters,
                new Dictionary<string, Func<string, Func<IFeature, bool>>>(), new Dictionary<string, Func<string, Func<ILinkTo, bool>>>());
        }
    }
}
