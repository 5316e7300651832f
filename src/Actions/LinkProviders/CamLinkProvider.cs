/*
 * Builds layer-2 links from switch CAM tables by matching learned MAC addresses against the MACs
 * of known nodes. Actualize and RejectDuplicate fill a shared MAC-to-node index from each node's
 * MAC address list and base bridge address. GetLinksToCurrentNodes then reads one node's CAM table
 * and returns one link per port address that maps to another node, so links can only reach nodes
 * indexed before that call. The provider never creates nodes.
 */
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;
using System.Collections.Generic;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Actions.LinkProviders
{
	public static class CamLinkProvider
	{
		/// <summary>
		/// The name is only returned by ToString.
		/// </summary>
		public static ILinkProvider Create(string name)
		{
			return new CamLinkProviderByCamTableFeature(name);
		}
		class CamLinkProviderByCamTableFeature : ILinkProvider
		{
			private readonly string name;
			public bool CanGenerateNodes { get { return false; } }

			/// <summary>
			/// One MAC can map to several node ids, and every match becomes its own link.
			/// </summary>
			readonly MultiDictionary<MacAddress, NID> nodesByMac = new MultiDictionary<MacAddress, NID>();

			public CamLinkProviderByCamTableFeature(string name)
			{
				this.name = name;
			}

			#region ILinkProvider Members


			public void Actualize(INode nodeInfo)
			{
				ActualizeForId(nodeInfo, nodeInfo.Id);
			}
			void ActualizeForId(INode nodeInfo, NID nodeId)
			{
				var macAddresses = nodeInfo.GetFeature<MacAddressList>(NodeFeatures.MacAddressList);
				nodesByMac.AddRange(macAddresses.Value, it => it, it => nodeId);
				var baseBridgeAddr = nodeInfo.GetFeature<BaseBridgeAddress>(NodeFeatures.BaseBridgeAddress);
				if (baseBridgeAddr.HasValue)
				{
					// The bridge address is converted to a MAC so CAM entries holding it match
					// this node too.
					nodesByMac.Add(baseBridgeAddr.Value.ToMAC(), nodeId);
				}
			}

			public IEnumerable<ILinkTo> GetLinksToCurrentNodes(INode nodeInfo)
			{
				var camMaybe = nodeInfo.GetFeature<CamTable>(NodeFeatures.CamTable);
				if (camMaybe.IsNone)
				{
					return Enumerable.Empty<ILinkTo>();
				}

				var portIDToPortInterfaceConverter = nodeInfo.GetFeature<PortInterfaceMap>(NodeFeatures.PortInterfaceMap);
				var ifIndexToPortInterfaceConverter = nodeInfo.GetFeature<InterfaceIndexMap>(NodeFeatures.InterfaceIndexMap);

				var links = new List<Layer2CamBasedLinkTo>(camMaybe.Value.GetRecordsCount());
				foreach (var port in camMaybe.Value.GetPorts())
				{
					var portInfo = Layer2PortInfo.Make(port, null, null, portIDToPortInterfaceConverter, ifIndexToPortInterfaceConverter);

					var addresses = camMaybe.Value.GetAddressesOnPort(port);

					foreach (var addr in addresses)
					{
						var candidateNodesByMac = nodesByMac.GetValuesForKey(addr);
						// Skipping the node's own id stops its own MACs, when they appear in its
						// CAM table, from producing self-links.
						foreach (var toID in candidateNodesByMac.Where(it => it != nodeInfo.Id))
						{
							var link = new Layer2CamBasedLinkTo(nodeInfo.Id, toID, portInfo, addr);
							links.Add(link);
						}
					}
				}

				return links;
			}

			public Maybe<INode> GetNewNode(INode nodeInfo)
			{
				return Maybe.None<INode>();
			}

			public void RejectDuplicate(INode existingNode, INode duplicate)
			{
				ActualizeForId(existingNode, existingNode.Id);
				// The duplicate's MACs are indexed under the kept node's id, so CAM entries for
				// them link to the surviving node.
				ActualizeForId(duplicate, existingNode.Id);
			}

			#endregion

			public override string ToString()
			{
				return name;
			}
		}


	}
}
