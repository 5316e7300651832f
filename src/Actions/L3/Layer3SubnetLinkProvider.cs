/*
 * Records, per subnet, which nodes are gateways for it and which are members, as each node is fed
 * to Actualize, then links a node to one chosen gateway for each subnet it belongs to. It can also
 * make a new gateway node for a member subnet that has no recorded gateway yet. Initialize must
 * run before GetLinksToCurrentNodes or GetNewNode, because it sets the node factory that both use
 * to resolve or create nodes. The gateway table is shared state and grows with every Actualize or
 * RejectDuplicate call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;

namespace ValteMex.Orion.Topology.Framework.Actions.L3
{
    public sealed class Layer3SubnetLinkProvider : ILinkProvider, ITopologyPhaseActionInit
    {
        public static ILinkProvider Create()
		{
            return new Layer3SubnetLinkProvider( it => true, true );
		}

        public static ILinkProvider Create( Func<Subnet, bool> subnetFilter, bool allowCreateNewNodes )
        {
            return new Layer3SubnetLinkProvider( subnetFilter, allowCreateNewNodes );
        }

        /// <summary>
        /// Decided once at construction; GetNewNode returns None whenever this is false.
        /// </summary>
        public bool CanGenerateNodes { get { return allowNewNodeGenerating; } }


        /// <summary>
        /// Subnet to the ids of nodes whose SubnetGateway feature lists it; only subnets accepted
        /// by the filter are recorded.
        /// </summary>
        private readonly MultiDictionary<Subnet, NID> routersForSubnet = new MultiDictionary<Subnet, NID>();
        private readonly MultiDictionary<Subnet, NID> nodesInSubnet = new MultiDictionary<Subnet, NID>();

        private INodeFactory nodeFactory;

        private readonly Func<Subnet, bool> subnetFilter;
        private readonly bool allowNewNodeGenerating;


        private Layer3SubnetLinkProvider( Func<Subnet, bool> subnetFilter, bool allowNewNodeGenerating )
        {
            this.subnetFilter = subnetFilter;
            this.allowNewNodeGenerating = allowNewNodeGenerating;
        }


        public void Actualize( INode nodeInfo )
        {
            // Filters both features the same way, so a subnet rejected by the filter is never
            // indexed, whichever role the node plays in it.
            var routerInfo = nodeInfo.GetFeature<SubnetGateway>( NodeFeatures.SubnetGateway );
            if ( routerInfo.HasValue )
                routersForSubnet.AddRange( routerInfo.Value.Where( subnetFilter ), it => it, it => nodeInfo.Id );

            var membership = nodeInfo.GetFeature<SubnetMembership>( NodeFeatures.SubnetMembership );
            if ( membership.HasValue )
                nodesInSubnet.AddRange( membership.Value.Where( subnetFilter ), it => it, it => nodeInfo.Id );
        }


        public IEnumerable<ILinkTo> GetLinksToCurrentNodes( INode nodeInfo )
        {
            var links = new List<ILinkTo>();

            var membership = nodeInfo.GetFeature<SubnetMembership>( NodeFeatures.SubnetMembership );
            if ( membership.HasValue )
            {
                // The filter is not applied here, but only gateways that Actualize recorded, after
                // filtering, can be found.
                foreach ( var subnet in membership.Value )
                {
                    var routersInSubnet = routersForSubnet.GetValuesForKey( subnet );
                    if ( routersInSubnet.AnyItems() )
                    {
                        var routerNodes = routersInSubnet.Select( nodeFactory.GetNodeById ).Select( it => new
                            {
                                Router = it,
                                Links = it.GetLinksOfType<Layer3NextHopFromLinkTo>(),
                            } ).ToArray();

                        // Prefers gateways with a next-hop link to this subnet or to a zero
                        // subnet; e.g. gateways 3 and 7 where only 7 has such a link pick 7, and
                        // if neither has one, the lowest id, 3, is picked.
                        var filtered = routerNodes.Where( it => it.Links.Any( link => link.TargetSubnet.IsEqual( subnet ) || link.TargetSubnet.IsZero() ) ).ToArray();

                        NID routerId;
                        if ( filtered.AnyItems() )
                            routerId = filtered.OrderBy( it => it.Router.Id ).First().Router.Id;
                        else
                            routerId = routersInSubnet.Min();

                        // A node that is itself the chosen gateway gets no link to itself for this
                        // subnet.
                        if ( routerId == nodeInfo.Id )
                            continue;

                        // Each chosen gateway yields two links: a plain direct link and one that
                        // also carries the subnet.
                        var directLayerLink = new Layer3DirectLinkTo( nodeInfo.Id, routerId );
                        var subnetLink = new Layer3SubnetLinkTo( nodeInfo.Id, routerId, subnet );

                        links.Add( directLayerLink );
                        links.Add( subnetLink );
                    }
                }
            }

            return links;
        }


        public Maybe<INode> GetNewNode( INode nodeInfo )
        {
            if ( !allowNewNodeGenerating )
                return Maybe.None<INode>();

            var membershipMaybe = nodeInfo.GetFeature<SubnetMembership>( NodeFeatures.SubnetMembership );
            // A node with a missing or empty membership cannot imply a gateway.
            if ( membershipMaybe.IsNone || membershipMaybe.Value.IsEmpty() )
                return Maybe.None<INode>();

            var membership = membershipMaybe.Value;
            // Picks only the first filtered subnet with no known gateway, so each call creates at
            // most one node; FirstOrDefault gives null when every such subnet is covered.
            var newSubnet = membership.Where( subnetFilter )
                                      .Where( it => routersForSubnet.DoesNotContainKey( it ) )
                                      .FirstOrDefault();

            if ( newSubnet == null )
                return Maybe.None<INode>();

            var newNode = nodeFactory.Create();

            // The new node carries only a gateway feature for that subnet; once it is passed to
            // Actualize, the subnet counts as covered.
            var gateway = new SubnetGateway();
            gateway.Add( newSubnet );
            newNode.SetFeature( gateway );

            return Maybe.Some( newNode );
        }


        /// <summary>
        /// Only the surviving node is re-indexed; the duplicate's features are not read.
        /// </summary>
        public void RejectDuplicate( INode existingNode, INode duplicate )
        {
            Actualize( existingNode );
        }


        public void Initialize( TopologyConfiguration configuration, ITopologyPhase parentPhase, TopologyPhaseContext phaseContext )
        {
            nodeFactory = configuration.NodeFactory;
        }
    }
}
