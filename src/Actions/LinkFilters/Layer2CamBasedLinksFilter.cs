/*
 * Filters the pending Layer2CamBasedLinkTo links that a topology phase holds per node in a
 * NewNodeLinksManager, removing or moving them by comparing them with the links and features
 * already stored in the INodeRepository. The static factories each return a new instance of one
 * private filter class. Before iterating, each filter copies the manager's nodes into an array or
 * list and then removes links through GetLinksForNode(...).Links. The filters that test
 * reachability share one ITransitiveLinkManager, built from Layer2PortToPortLinkTo links and
 * cached in the IDataContainer under DirectLinkGraphManagerKey. RemoveByTransitiveConnection
 * chains three removal passes in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Logging;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Engine.Internals;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Links;

namespace ValteMex.Orion.Topology.Framework.Actions.LinkFilters
{
	public static class Layer2CamBasedLinksFilter
	{
		private const string filtersLogNamespace = "ValteMex.Orion.Topology.Framework.LinkFilters";

		/// <summary>
		/// Shared by all filters for warnings about targets that lose all their links or keep a
		/// link that failed a check, and for the progress messages of the transitive passes.
		/// </summary>
		private static readonly Log mainLog = new Log();
		/// <summary>
		/// Key under which CreateDirectLinkManager caches the ITransitiveLinkManager in the
		/// IDataContainer.
		/// </summary>
		private const string DirectLinkGraphManagerKey = "Layer2CamBasedLinksFilter.DirectLinkGraphManagerKey";


		/// <summary>
		/// Each factory returns a new instance. Apart from the logging configuration set by
		/// Initialize, and the node factory of the virtual-node filter, the filters hold no state
		/// between calls.
		/// </summary>
		public static INewLinksFilter CreateByLowestId()
		{
			return new ByLowestId();
		}

		public static INewLinksFilter CreateBySharedPort()
		{
			// false: a cam link whose source port already has a port-to-port link is removed even
			// when it is the last link to its target.
			return new BySharedPort(false);
		}

		public static INewLinksFilter CreateBySharedPortAndKeepAtLeastOne()
		{
			// true: the last remaining link to a target is kept with a warning instead of being
			// removed.
			return new BySharedPort(true);
		}

		public static INewLinksFilter CreateBySharedPortWithDirectLink()
		{
			return new BySharedPortWithDirectLink(false);
		}

		public static INewLinksFilter CreateBySharedPortWithDirectLinkAndKeepAtLeastOne()
		{
			return new BySharedPortWithDirectLink(true);
		}

		public static INewLinksFilter CreateBySharedPortWithDirectLinkTransitively()
		{
			return new SharedPortWithDirectLinkTransitively();
		}

		public static INewLinksFilter CreateByFoundPathViaDirectLinks()
		{
			return new ByFoundPathViaDirectLinks();
		}

		public static INewLinksFilter CreateMovingLinksToVirtualNode(INodeFactory nodeFactory)
		{
			// The factory creates the proxy nodes that receive links moved off a shared port.
			return new MovingLinksToVirtualNode(nodeFactory);
		}

		public static INewLinksFilter CreateMovingLinksToDirectlyConnectedNode()
		{
			return new MovingLinksToDirectlyConnectedNode();
		}

		public static INewLinksFilter CreateByRemoveOverlappingLinks()
		{
			return new RemoveOverlappingLinks();
		}

		public static INewLinksFilter CreateByRemoveLinksToBridge()
		{
			return new RemoveLinksToBridge();
		}

		public static INewLinksFilter CreateByRemoveLinksToDuplicateMacAddress()
		{
			return new RemoveLinksToDuplicateMacAddress();
		}

		public static INewLinksFilter CreateFilterRemoveByTransitiveConnection()
		{
			return new RemoveByTransitiveConnection();
		}

		/// <summary>
		/// RemoveByTransitiveConnection also calls this factory to run its first pass, so this
		/// filter runs both on its own and as part of that chain.
		/// </summary>
		public static INewLinksFilter RemoveTransitiveLinksFromPureTargets()
		{
			return new RemoveTransitiveLinksFromPureTargetsImpl();
		}

		public static INewLinksFilter CreateByRemoveNodesToVirtualMachine()
		{
			return new RemoveNodesToVirtualMachine();
		}

		/// <summary>
		/// Among cam links that share a target, keeps only those whose source has the lowest node
		/// id. Example: target T reached from sources 5, 2 and 9 keeps 2→T and drops 5→T and 9→T.
		/// Several links from source 2 itself would all stay, and a target with a single link is
		/// never touched.
		/// </summary>
		class ByLowestId : INewLinksFilter, ITopologyPhaseActionInit
		{
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (ByLowestId).Name));
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager nodes)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				var nodesWithNewLinks = nodes.GetNodes().ToArray();

				var newNodeLinksEnumerables = 
					nodesWithNewLinks.Select(it => nodes.GetLinksForNode(it));
				// ToArray copies every cam link before any removal. The groups below are built
				// from this copy, so RemoveLink on the live storages cannot disturb the loops.
				var allLayer2CamLinks = newNodeLinksEnumerables.SelectMany(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>()).ToArray();
				// Only targets with more than one incoming cam link have anything to drop.
				var groupedLinksBySameTarget = 
					allLayer2CamLinks
					.GroupBy(it => it.TargetNodeId)
					.Where(it => it.Count() > 1);
				
				foreach(var linkGroup in groupedLinksBySameTarget)
				{
					var sameTargetNodeGroup = linkGroup.AsEnumerable();
					// Min relies on NID ordering. Every link whose source equals this value
					// survives.
					var lowestId = sameTargetNodeGroup.Min(it => it.SourceNodeId);
					foreach(var otherLink in sameTargetNodeGroup)
					{
						var otherSourceNodeId = otherLink.SourceNodeId;
						if (otherSourceNodeId != lowestId)
						{
							// The link is removed from its own source's storage, which is found
							// through the manager by source id.
							var otherNodeLinks = nodes.GetLinksForNode(otherSourceNodeId);
							otherNodeLinks.Links.RemoveLink(otherLink);
						}
					}
				}

                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			/// <summary>
			/// Replaces the empty default with the parent phase's configuration. The filters that
			/// log per link read LinksFiltering from it.
			/// </summary>
			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase, TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}
		}
		
		/// <summary>
		/// Drops a cam link when its source node already has a port-to-port link on a port similar
		/// to the cam link's source port; the log reason is that the port is already used.
		/// </summary>
		class BySharedPort : INewLinksFilter, ITopologyPhaseActionInit
		{
			/// <summary>
			/// When true, the last remaining link to a target survives even if it fails the check.
			/// </summary>
			readonly bool keepAtLeastOne;
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (BySharedPort).Name));
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			public BySharedPort(bool keepAtLeastOne)
			{
				this.keepAtLeastOne = keepAtLeastOne;
			}

			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				var nodesWithNewLinks = newLinksManager.GetNodes().ToArray();

				var newNodeLinksEnumerables = 
					nodesWithNewLinks.Select(it => newLinksManager.GetLinksForNode(it));
				var allLayer2CamLinks = newNodeLinksEnumerables.SelectMany(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>()).ToArray();
				var groupedLinksBySameTarget = 
					allLayer2CamLinks
					.GroupBy(it => it.TargetNodeId);
				
				foreach(var linkGroup in groupedLinksBySameTarget)
				{
					var target = linkGroup.Key;
					// Counts the links to this target that are still present. It falls with each
					// removal and decides both the keepAtLeastOne case and the final warning.
					var links = linkGroup.Count();
					foreach(var sameTargetNodeGroup in linkGroup)
					{
						var srcNodeId = sameTargetNodeGroup.SourceNodeId;
						var sourcePort = sameTargetNodeGroup.SourcePort;
						// The source node is read from the repository, so only port-to-port links
						// already stored there count, not pending new ones.
						var srcNode = nodeRepository.GetNodeById(srcNodeId);
						var containsDirectLink =
							srcNode
								.GetLinksOfType<Layer2PortToPortLinkTo>()
								.Any(it => it.SourcePort.IsSimilar(sourcePort));
						if (containsDirectLink)
						{
							var newSourceNodeNewLinks = newLinksManager.GetLinksForNode(srcNodeId);
							// Example with three failing links to T and keepAtLeastOne true: links
							// goes 3→2→1 over two removals, and the third link is kept with a
							// warning. With false, all three are removed and links reaches 0.
							if (!keepAtLeastOne || links > 1)
							{
								newSourceNodeNewLinks.Links.RemoveLink(sameTargetNodeGroup);
								--links;
                                // The verbose message is written only when verbose logging is on
                                // and the phase's LinksFiltering configuration accepts this
                                // source, target and link.
                                if (log.IsVerboseEnabled &&
                                    logCfg.LinksFiltering.IsEnabled && logCfg.LinksFiltering.Accept(nodeRepository.GetNodeById(sameTargetNodeGroup.SourceNodeId),  nodeRepository.GetNodeById(sameTargetNodeGroup.TargetNodeId), sameTargetNodeGroup))
								    log.VerboseFormat("Removing link: '{0}' because source port '{1}' is already used on node '{2}'.",sameTargetNodeGroup, sourcePort, srcNodeId);
							}
							else if (keepAtLeastOne && links <= 1)
							{
                                mainLog.WarnFormat("One link '{0}' with target node '{1}' has been detected as incorrect but kept there because of required setting.", sameTargetNodeGroup, target);
							}
						}
					}
                    // Only possible without keepAtLeastOne, once every link to the target has
                    // failed the check.
                    if (links <= 0)
					{
                        mainLog.WarnFormat("All links with target node '{0}' has been removed by filter.", target);
					}
				}

                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase, TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}
		}

		/// <summary>
		/// Like BySharedPort, but a port-to-port link on the source port only condemns the cam link
		/// when that link leads to another source of the same target, either directly or, per the
		/// shared ITransitiveLinkManager, transitively.
		/// </summary>
		class BySharedPortWithDirectLink : INewLinksFilterEx, ITopologyPhaseActionInit
		{
			readonly bool keepAtLeastOne;
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (BySharedPortWithDirectLink).Name));
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			public BySharedPortWithDirectLink(bool keepAtLeastOne)
			{
				this.keepAtLeastOne = keepAtLeastOne;
			}

			/// <summary>
			/// The overload without a container passes a fresh EmptyDataContainer, so no
			/// ITransitiveLinkManager cached by an earlier filter is reused.
			/// </summary>
			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager)
			{
				Filter(nodeRepository, newLinksManager, new EmptyDataContainer());
			}

			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager, IDataContainer container)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				// Gets the shared reachability manager, or builds it if none is cached; see
				// CreateDirectLinkManager.
				var directLinksManager = Layer2CamBasedLinksFilter.CreateDirectLinkManager(nodeRepository, container);
				var nodesWithNewLinks = newLinksManager.GetNodes().ToList();

				var newNodeLinksEnumerables = 
					nodesWithNewLinks.Select(it => newLinksManager.GetLinksForNode(it));
				// The count only sizes the list below. Because newNodeLinksEnumerables is lazy,
				// GetLinksForNode runs again for each node when the list is built.
				var linkCount = newNodeLinksEnumerables.Sum(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>().CountEx());
				var allLayer2CamLinks =
					newNodeLinksEnumerables
					.SelectMany(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>())
					.ToList(linkCount);

				var groupedLinksBySameTarget = 
					allLayer2CamLinks
						.GroupBy(it => it.TargetNodeId);
				
				foreach(var linkGroup in groupedLinksBySameTarget)
				{
					var target = linkGroup.Key;
					// Despite its name, this set holds the source node ids of all links to the
					// target. It is built once per group and is not shrunk when links are removed,
					// so a removed source still counts here.
					var targetNodesOfLinks = linkGroup.Select(it => it.SourceNodeId).ToHashSet();
					var targetNodesSet = new ReadOnlySetWrapper<NID>(targetNodesOfLinks);
					// Tracks how many links to the target remain, and decides whether the last one
					// is kept.
					var links = linkGroup.Count();
					foreach(var linkTo in linkGroup)
                    {
						var srcNodeId = linkTo.SourceNodeId;
						var sourcePort = linkTo.SourcePort;
						var srcNode = nodeRepository.GetNodeById(srcNodeId);
                        var newSourceNodeNewLinks = newLinksManager.GetLinksForNode(srcNodeId);
						var portToPortLinksOfSrcNode =
							srcNode
								.GetLinksOfType<Layer2PortToPortLinkTo>()
								.Where(it => it.SourcePort.IsSimilar(sourcePort));

						// At most one port-to-port link acts per cam link, because every branch
						// that removes or keeps the link ends with break.
						foreach(var layer2PortToPortLink in portToPortLinksOfSrcNode)
						{
							// Example: cam links A→T on port 1 and B→T, where A has a port-to-port
							// link from port 1 to B. B is in the set, so A→T is removed and T
							// remains linked from B.
							if (targetNodesOfLinks.Contains(layer2PortToPortLink.TargetNodeId))
							{
                                // With one link left and keepAtLeastOne set, the link stays and no
                                // further port-to-port links are checked for it.
                                if (links == 1 && keepAtLeastOne)
								{
                                    mainLog.WarnFormat("All links for target node {0} has been detected as incorrect. Keeping last link '{1}' to make node connected.", target, linkTo);
									break;
								}
                                // Without keepAtLeastOne the last link is still removed, after a
                                // warning that the target loses all its links.
                                if (links == 1 && !keepAtLeastOne)
                                {
                                    mainLog.WarnFormat("All links for target node {0} has been detected as incorrect and removed.", target);
                                }


                                newSourceNodeNewLinks.Links.RemoveLink(linkTo);
                                --links;
								
                                if (log.IsVerboseEnabled &&
                                    logCfg.LinksFiltering.IsEnabled && logCfg.LinksFiltering.Accept(nodeRepository.GetNodeById(linkTo.SourceNodeId),  nodeRepository.GetNodeById(linkTo.TargetNodeId), linkTo))
                                    log.VerboseFormat("Removing link: '{0}' because source port '{1}' is already used on node '{2}' for link '{3}'.",linkTo, sourcePort, srcNodeId, layer2PortToPortLink);

								break;
							}
							else if(directLinksManager.AreTransitivelyConnectedWithSomeNode(layer2PortToPortLink.SourceNodeId, layer2PortToPortLink.TargetNodeId, targetNodesSet))
							{
                                // Reached when the neighbour on the shared port is not itself a
                                // source of the target, but the manager reports the port-to-port
                                // link's ends as transitively connected with some node of the set.
                                // The same keep and remove rules apply as above.
                                if (links == 1 && keepAtLeastOne)
								{
                                    mainLog.WarnFormat("All links for target node {0} has been detected as incorrect. Keeping last link '{1}' to make node connected.", target, linkTo);
									break;
								}
                                if (links == 1 && !keepAtLeastOne)
                                {
                                    mainLog.WarnFormat("All links for target node {0} has been detected as incorrect and removed.", target);
                                }

                                newSourceNodeNewLinks.Links.RemoveLink(linkTo);
                                --links;
								
                                if (log.IsVerboseEnabled &&
                                    logCfg.LinksFiltering.IsEnabled && logCfg.LinksFiltering.Accept(nodeRepository.GetNodeById(linkTo.SourceNodeId),  nodeRepository.GetNodeById(linkTo.TargetNodeId), linkTo))
                                    log.InfoFormat("Removing link: '{0}' because source port '{1}' is already used on node '{2}' for link '{3}' starting path to another source link..",linkTo, sourcePort, srcNodeId, layer2PortToPortLink);

								break;
							}
						}
					}
				}

                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase, TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}
		}

		/// <summary>
		/// Drops a cam link when any port-to-port link on its source port has ends that the shared
		/// manager reports as transitively connected with the link's target. No count is kept, so
		/// every link to a target can be removed.
		/// </summary>
		class SharedPortWithDirectLinkTransitively: INewLinksFilterEx, ITopologyPhaseActionInit
		{
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (SharedPortWithDirectLinkTransitively).Name));
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager)
			{
				Filter(nodeRepository, newLinksManager, new EmptyDataContainer());
			}

			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager, IDataContainer container)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				// Same cached-manager lookup as the other reachability filters.
				var directLinksManager = Layer2CamBasedLinksFilter.CreateDirectLinkManager(nodeRepository, container);
				var nodesWithNewLinks = newLinksManager.GetNodes().ToArray();
				var newNodeLinksEnumerables = 
					nodesWithNewLinks.Select(it => newLinksManager.GetLinksForNode(it));
				
				var allLayer2CamLinks = newNodeLinksEnumerables.SelectMany(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>()).ToArray();
				var groupedLinksBySameTarget = 
					allLayer2CamLinks
						.GroupBy(it => it.TargetNodeId);
				
				foreach(var linkGroup in groupedLinksBySameTarget)
				{
					var target = linkGroup.Key;
					foreach(var sameTargetNodeGroup in linkGroup)
					{
						var srcNodeId = sameTargetNodeGroup.SourceNodeId;
						var sourcePort = sameTargetNodeGroup.SourcePort;
						var srcNode = nodeRepository.GetNodeById(srcNodeId);
						var newSourceNodeNewLinks = newLinksManager.GetLinksForNode(srcNodeId);
						var portToPortLinksOfSrcNode =
							srcNode
								.GetLinksOfType<Layer2PortToPortLinkTo>()
								.Where(it => it.SourcePort.IsSimilar(sourcePort));

						foreach(var layer2PortToPortLink in portToPortLinksOfSrcNode)
						{
							// The third argument is the cam link's target, not the set of its
							// sources used by BySharedPortWithDirectLink.
							if (directLinksManager.AreTransitivelyConnected(layer2PortToPortLink.SourceNodeId, layer2PortToPortLink.TargetNodeId, target))
							{
								newSourceNodeNewLinks.Links.RemoveLink(sameTargetNodeGroup);
								break;
							}
						}
					}
				}

                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase, TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}
		}

		/// <summary>
		/// Works from the target side. For a target with Layer2DirectLinkTo links in the
		/// repository, each cam link whose source the manager reports as transitively connected
		/// through one of those direct links is dropped. Targets without such links keep all their
		/// cam links.
		/// </summary>
		class ByFoundPathViaDirectLinks : INewLinksFilterEx, ITopologyPhaseActionInit
		{
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (ByFoundPathViaDirectLinks).Name));
			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager)
			{
				Filter(nodeRepository, newLinksManager, new EmptyDataContainer());
			}

			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager, IDataContainer container)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				var directLinksManager = Layer2CamBasedLinksFilter.CreateDirectLinkManager(nodeRepository, container);
				
				var nodesWithNewLinks = newLinksManager.GetNodes().ToArray();
				var newNodeLinksEnumerables = 
					nodesWithNewLinks.Select(newLinksManager.GetLinksForNode);
				
				var allLayer2CamLinks = newNodeLinksEnumerables.SelectMany(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>()).ToArray();
				var groupedLinksBySameTarget = 
					allLayer2CamLinks
						.GroupBy(it => it.TargetNodeId);

				foreach(var linkGroup in groupedLinksBySameTarget)
				{
					var targetNodeId = linkGroup.Key;
					var targetNode = nodeRepository.GetNodeById(targetNodeId);
					// These are Layer2DirectLinkTo links, while the manager is built from
					// Layer2PortToPortLinkTo links; see CreateDirectLinkManager.
					var directLinksOfTargetNode = targetNode.GetLinksOfType<Layer2DirectLinkTo>();
					if (directLinksOfTargetNode.AnyItems())
					{
						foreach(var otherNodeLink in linkGroup)
						{
							var srcId = otherNodeLink.SourceNodeId;
							var nodeWithNewLink = newLinksManager.GetLinksForNode(srcId);

							// Any stops at the first direct link of the target that yields a
							// connection.
							bool areConnected =
								directLinksOfTargetNode.Any(
									it => directLinksManager.AreTransitivelyConnected(it.SourceNodeId, it.TargetNodeId, srcId));

							if (areConnected)
							{
								nodeWithNewLink.Links.RemoveLink(otherNodeLink);
							}
						}
					}
				}

                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase, TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}
		}


		/// <summary>
		/// When several cam links leave one node through the same port and that port has no
		/// port-to-port link, inserts a proxy node between the node and those targets. Example: N
		/// has cam links on port 3 to T1 and T2. Afterwards there is N→V on port 3 with an empty
		/// MAC, plus V→T1 and V→T2 with unknown ports and the original target MACs.
		/// </summary>
		sealed class MovingLinksToVirtualNode : INewLinksFilter, ITopologyPhaseActionInit
		{
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (MovingLinksToVirtualNode).Name));
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			readonly INodeFactory nodeFactory;

			public MovingLinksToVirtualNode(INodeFactory nodeFactory)
			{
				this.nodeFactory = nodeFactory;
			}

			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				// Because this is a snapshot, proxy nodes added with AddNode during the loop are
				// not visited.
				var nodesWithNewLinks = newLinksManager.GetNodes().ToArray();
				var newNodeLinksEnumerables = 
					nodesWithNewLinks
						.Select(it => newLinksManager.GetLinksForNode(it));

				foreach(var nodeWithNewLink in newNodeLinksEnumerables)
				{
					// get cam based link of the new link
					var camBasedLinkTo = nodeWithNewLink.Links.GetLinksOfType<Layer2CamBasedLinkTo>();
					// working on nodes with two or more links via same port
					var groupedLinks = 
						camBasedLinkTo
							// only for same ports
							.GroupBy(it => it.SourcePort)
							.Where(it => it.Count() > 1);

					// Ports that already have a port-to-port link are skipped. Matching here uses
					// exact port equality through the set, not IsSimilar.
					var directLinksOfCurrentNode = nodeWithNewLink.Node.GetLinksOfType<Layer2PortToPortLinkTo>();					
					var linksToVirtualNodes  = 
						ObjectExtension.ToReadOnlySet(directLinksOfCurrentNode.Select(it => it.SourcePort));
					// GroupBy buffers the node's cam links on first enumeration, so removing
					// grouped links inside this loop does not disturb it.
					foreach(var groupedLink in groupedLinks)
					{
						var port = groupedLink.Key;
						if (linksToVirtualNodes.DoesNotContain(port))
						{
							// A fresh node marked with the ProxyNode feature stands in for
							// whatever lies behind the port.
							var newUnknownNode = nodeFactory.Create();
							newUnknownNode.SetFeature(ProxyNode.Instance);
                            var nodeLinks = new NewNodeLinks(newUnknownNode, new LinksStorage());
							
							// create link to new node and set port unknown
							nodeLinks.Links.AddRange(groupedLink.Select(it 
							                                            =>new Layer2CamBasedLinkTo(newUnknownNode.Id, it.TargetNodeId, Layer2PortInfo.Unknown, it.TargetMac)));
							
							// remove grouped links
							var tmpEnumerableRefForLambdaToSatisfyResharper = groupedLink;
							// The originals are removed only after their copies have been built
							// from them.
							tmpEnumerableRefForLambdaToSatisfyResharper.ForEachItem(it => 
							                                                        nodeWithNewLink.Links.RemoveLink(it));

							// new port links
                            nodeWithNewLink.Links.AddLinkTo(new Layer2CamBasedLinkTo(nodeWithNewLink.Node.Id, newUnknownNode.Id, port,
							                                                         MacAddress.Empty));
                            
							// Registers the proxy with its links in the manager; without this the
							// copied links would exist only in the local NewNodeLinks.
							newLinksManager.AddNode(nodeLinks);
                            
							log.VerboseFormat("Links from node {0} moved to virtual node {1} via port {2}.",
                              nodeWithNewLink.Node.Id, newUnknownNode.Id, port);
						}
					}

				}

                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase,
				TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}
		}

		/// <summary>
		/// Uses the same grouping as the virtual-node filter, but for a shared port that does have
		/// a port-to-port link. The grouped cam links are re-sourced from the node at the other end
		/// of that link, with an unknown port, and removed from the current node. No link from the
		/// current node to that neighbour is added.
		/// </summary>
		sealed class MovingLinksToDirectlyConnectedNode : INewLinksFilter, ITopologyPhaseActionInit
		{
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (MovingLinksToDirectlyConnectedNode).Name));
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				// Because this is a snapshot, neighbour entries added with AddNode below are not
				// visited by this loop.
				var nodesWithNewLinks = newLinksManager.GetNodes().ToArray();
				var newNodeLinksEnumerables = 
					nodesWithNewLinks.Select(it => newLinksManager.GetLinksForNode(it));

				foreach(var nodeWithNewLink in newNodeLinksEnumerables)
				{
					// get cam based link of the new link
					var camBasedLinkToEnumerable = nodeWithNewLink.Links.GetLinksOfType<Layer2CamBasedLinkTo>();
					var groupedLinks = 
						camBasedLinkToEnumerable
							// only for same ports
							.GroupBy(it => it.SourcePort)
							.Where(it => it.Count() > 1);

					var directLinksOfCurrentNode = nodeWithNewLink.Node.GetLinksOfType<Layer2PortToPortLinkTo>();
                    // A port can map to several neighbours; only the first value returned for a
                    // port is used.
                    var linksPortToNodeDict = new MultiDictionary<Layer2PortInfo, NID>(); // port -> node
					directLinksOfCurrentNode.ForEachItem(it => linksPortToNodeDict.Add(it.SourcePort, it.TargetNodeId));

					foreach(var groupedLink in groupedLinks)
					{
						var port = groupedLink.Key;

						if (linksPortToNodeDict.ContainsKey(port))
						{
							var destinationNid = linksPortToNodeDict.GetValuesForKey(port).First();
							var destinationNode = nodeRepository.GetNodeById(destinationNid);
							var destinationNodeLinks = newLinksManager.GetLinksForNode(destinationNode.Id);
							// The neighbour may have no pending links yet. In that case an empty
							// entry is created and registered to hold the moved links.
							if (destinationNodeLinks == null)
							{
								destinationNodeLinks = new NewNodeLinks(destinationNode, new LinksStorage());
								newLinksManager.AddNode(destinationNodeLinks);
							}
							// Moved links keep their target and MAC but get Layer2PortInfo.Unknown
							// as source port. If the neighbour comes later in the snapshot, it is
							// visited afterwards, and these moved links then group together under
							// that unknown port.
							destinationNodeLinks.Links.AddRange(groupedLink
							                                    .Select(it => 
							                                            new Layer2CamBasedLinkTo(destinationNode.Id, it.TargetNodeId, Layer2PortInfo.Unknown, it.TargetMac)));
							
							var tmpEnumerableRefForLambdaToSatisfyResharper = groupedLink;
							tmpEnumerableRefForLambdaToSatisfyResharper.ForEachItem(it => 
							                                                        					nodeWithNewLink.Links.RemoveLink(it));
                            
							log.VerboseFormat("Links from node {0} moved to node {1} via port {2}.",
                                                         nodeWithNewLink.Node.Id, destinationNode.Id, port.ToString());
						}
					}
				}

                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase, TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}
		}

		/// <summary>
		/// Keeps one cam link per ordered source-target pair. Example: three links A→T via ports 1,
		/// 2 and 3 keep the one met first and remove the other two. B→T is a different pair and is
		/// untouched.
		/// </summary>
		sealed class RemoveOverlappingLinks : INewLinksFilter, ITopologyPhaseActionInit
		{
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (RemoveOverlappingLinks).Name));
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				var nodesWithNewLinks = newLinksManager.GetNodes().ToArray();
				var newNodeLinksEnumerables = 
					nodesWithNewLinks.Select(it => newLinksManager.GetLinksForNode(it));

				var allLayer2CamLinks = newNodeLinksEnumerables.SelectMany(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>()).ToArray();

				// if they have same target and source then they connect also same nodes
				var groupedByTargetAndSource =
					allLayer2CamLinks
						.GroupBy(it =>
						         {
						         	var src = it.SourceNodeId;
						         	// Source and target ids are combined into one long key so the
						         	// pair can be grouped directly.
						         	return ArithmeticHelper.CreateInt64(src.Value, it.TargetNodeId.Value);
						         }).Where(it => it.AtLeast(2));

				foreach(var x in groupedByTargetAndSource)
				{
					log.InfoFormat("Removing following links except '{0}' because they connect same node.", 
					               x.FirstOrDefault());
					// GroupBy keeps source order, so the survivor is the first such link in
					// GetNodes order and then storage order.
					foreach( var z in x.Skip(1))
					{
						newLinksManager.GetLinksForNode(z.SourceNodeId).Links.RemoveLink(z);

                        if (log.IsVerboseEnabled &&
                            logCfg.LinksFiltering.IsEnabled && logCfg.LinksFiltering.Accept(nodeRepository.GetNodeById(z.SourceNodeId),  nodeRepository.GetNodeById(z.TargetNodeId), z))
						    log.VerboseFormat("Removed link: '{0}'.", z.ToString());
					}
				}

                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase,
				TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}
		}

		/// <summary>
		/// Removes every cam link whose target node in the repository has the CamTable feature,
		/// regardless of source or port.
		/// </summary>
		sealed class RemoveLinksToBridge : INewLinksFilter, ITopologyPhaseActionInit
		{
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (RemoveLinksToBridge).Name));
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				var nodesWithNewLinks = newLinksManager.GetNodes().ToArray();
				var newNodeLinksEnumerables = 
					nodesWithNewLinks.Select(newLinksManager.GetLinksForNode);

				var allLayer2CamLinks = newNodeLinksEnumerables.SelectMany(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>()).ToArray();

				// Built from all repository nodes, not only those with pending links.
				var nodesWithBridgeCamTable = 
					ObjectExtension.ToReadOnlySet(
					                                 nodeRepository.AllNodes()
						.Where(it => it.HasFeature(NodeFeatures.CamTable))
						.Select(it => it.Id));

				// Lazy over the array copy, so removing links while iterating does not affect it.
				var linksWhereTargetHasCamTable = allLayer2CamLinks.Where(it => nodesWithBridgeCamTable.Contains(it.TargetNodeId));
				foreach(var link in linksWhereTargetHasCamTable)
				{
					newLinksManager.GetLinksForNode(link.SourceNodeId).Links.RemoveLink(link);

                    if (log.IsVerboseEnabled && 
                        logCfg.LinksFiltering.IsEnabled && logCfg.LinksFiltering.Accept(nodeRepository.GetNodeById(link.SourceNodeId),  nodeRepository.GetNodeById(link.TargetNodeId), link))
					    log.VerboseFormat("Removed link '{0}' because target node '{1}' is bridge.", link, link.TargetNodeId);
				}

                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase,
				TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}
		}

		/// <summary>
		/// Resolves MACs seen on several target nodes. A link carrying such a MAC is removed only
		/// when its target also has an incoming link with an unshared MAC, so a target is not cut
		/// off by this filter.
		/// </summary>
		sealed class RemoveLinksToDuplicateMacAddress : INewLinksFilter, ITopologyPhaseActionInit
		{
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (RemoveLinksToDuplicateMacAddress).Name));
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				var nodesWithNewLinks = newLinksManager.GetNodes().ToArray();
				var newNodeLinksEnumerables = 
					nodesWithNewLinks.Select(it => newLinksManager.GetLinksForNode(it));

				var allLayer2CamLinks = newNodeLinksEnumerables.SelectMany(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>()).ToArray();

				// A MAC is suspicious when the links carrying it point at two or more distinct
				// target nodes. Several links to one node with the same MAC do not count.
				var multipleMacsGroupedByMac = allLayer2CamLinks
					.GroupBy(it => it.TargetMac)
					.Where(it => it.Select(it2 => it2.TargetNodeId).Distinct().AtLeast(2)).ToList();

				var suspiciousMacs = multipleMacsGroupedByMac.Select(it => it.Key).ToReadOnlySet();
				// For each target node, the number of its incoming links whose MAC is not
				// suspicious. Every target appears as a key, so the lookup below always finds an
				// entry.
				var longCounting = allLayer2CamLinks
					.GroupBy(it => it.TargetNodeId)
					.ToDictionary(it => it.Key, it => it.Count(it2 => suspiciousMacs.DoesNotContain(it2.TargetMac)));
				foreach(var camLinksWithEqualMac in multipleMacsGroupedByMac)
				{
					// Example: MAC M reaches T1 and T2, and T1 is also reached via a unique MAC N.
					// The counts are then T1=1 and T2=0, so the M link to T1 is removed and the M
					// link to T2 stays as T2's only way in.
					var linksFromSuspiciousMacs = camLinksWithEqualMac.Where(it => longCounting[it.TargetNodeId] > 0);
					foreach (var suspiciousLink in linksFromSuspiciousMacs)
					{
						var newLinksManagerForLinksFrom =
							newLinksManager.GetLinksForNode(suspiciousLink.SourceNodeId);
						newLinksManagerForLinksFrom.Links.RemoveLink(suspiciousLink);
                        if (log.IsVerboseEnabled &&
                            logCfg.LinksFiltering.IsEnabled && logCfg.LinksFiltering.Accept(nodeRepository.GetNodeById(suspiciousLink.SourceNodeId),  nodeRepository.GetNodeById(suspiciousLink.TargetNodeId), suspiciousLink))
					    log.VerboseFormat("Removing link '{0}' because MAC '{1}' is registered on more nodes and target node '{2}' is connected also via different MAC address.", suspiciousLink, camLinksWithEqualMac.Key, suspiciousLink.TargetNodeId);
					}
				}

                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase,
				TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}
		}

		/// <summary>
		/// Handles targets that never appear as a cam source themselves. A link S→H on port p is
		/// dropped when, among links between cam sources, S's port p also reaches a node that
		/// itself links to H. The number of links to H never drops below one.
		/// </summary>
		sealed class RemoveTransitiveLinksFromPureTargetsImpl : INewLinksFilterEx, ITopologyPhaseActionInit
		{
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (RemoveTransitiveLinksFromPureTargetsImpl).Name));
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager)
			{
				Filter(nodeRepository, newLinksManager, new EmptyDataContainer());
			}

			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager, IDataContainer container)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				DoFilter(nodeRepository, newLinksManager, container);

                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			private void DoFilter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager, IDataContainer container)
			{
				var mainLog = Layer2CamBasedLinksFilter.mainLog;
				mainLog.InfoFormat("Starting filter RemoveTransitiveLinksFromPureTargets.");

				var nodesWithNewLinks = newLinksManager.GetNodes().ToArray();
				var newNodeLinksEnumerables =
					nodesWithNewLinks.Select(it => newLinksManager.GetLinksForNode(it));

				var allLayer2CamLinks = newNodeLinksEnumerables.SelectMany(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>()).ToArray();

				mainLog.InfoFormat("Input links: {0}", allLayer2CamLinks.Length);

				// Every node that is the source of at least one pending cam link.
				var sourceCamNodes = allLayer2CamLinks.Select(it => it.SourceNodeId).ToReadOnlySet();

				// Groups of links whose target is not in sourceCamNodes.
				var linksConnectingTargetsNotConnectedToCamSource = 
					allLayer2CamLinks
						.GroupBy(it => it.TargetNodeId)
						.Where(it => sourceCamNodes.DoesNotContain(it.Key));
				// Links with a known port id whose ends are both cam sources; they record which
				// other sources each source port reaches.
				var linksFilteredUnknownPortsAndNodesWithSrouceCam =
					allLayer2CamLinks
						.Where(it => it.SourcePort.PortId != null)
						.Where(it => 
						       sourceCamNodes.Contains(it.SourceNodeId)
						       && sourceCamNodes.Contains(it.TargetNodeId));
				// The key is the source node and port id combined into one long, and the value is
				// the target id. Links with a null port id were excluded above, so PortId.Value
				// always has a value here.
				var multimap = new MultiDictionary<long, int>();
                multimap.AddRange(linksFilteredUnknownPortsAndNodesWithSrouceCam,
                                  it => ArithmeticHelper.CreateInt64(it.SourceNodeId.Value, it.SourcePort.PortId.Value),
                                  it => it.TargetNodeId.Value);
				int counter = 0;
				foreach(var x in linksConnectingTargetsNotConnectedToCamSource)
				{
					// The source ids linking to this target, compared against the multimap's
					// values.
					var targetConnections = x.Select(it => it.SourceNodeId.Value).ToReadOnlySet();
					// Counts every link in the group, including those with a null port id. Those
					// links are skipped below but still count toward the one that is kept.
					var sourceCount = x.Count();

					foreach(var link in x)
					{
						var srcId = link.SourceNodeId;
						if (link.SourcePort.PortId == null)
							continue;

                        // Example, given IsIntersection holds: S1 port 5 reaches S2 among source
                        // links, and both S1 and S2 link to H. The S1→H link on port 5 is removed
                        // and sourceCount drops to 1.
                        var transitiveLinksValues = multimap.GetValuesForKey(ArithmeticHelper.CreateInt64(link.SourceNodeId.Value, link.SourcePort.PortId.Value));
                        var intersection = transitiveLinksValues.IsIntersection(targetConnections);
						if (intersection)
						{
							// When the last counted link also matches, the loop ends, so links
							// after it in the group are not examined.
							if (sourceCount <= 1)
							{
								break; // remain last one because they are all wrong and anyway we are not placing node between two nodes
							}
							--sourceCount;

                            ++counter;

                            var newLinksManagerForSourceNode = newLinksManager.GetLinksForNode(srcId);
                            newLinksManagerForSourceNode.Links.RemoveLink(link);

                            if (log.IsVerboseEnabled &&
                                logCfg.LinksFiltering.IsEnabled && logCfg.LinksFiltering.Accept(nodeRepository.GetNodeById(link.SourceNodeId),  nodeRepository.GetNodeById(link.TargetNodeId), link))
                                log.VerboseFormat("Link '{0}' removed because source bridge port is connected to another bridge also connected to link's target.", link.ToString(), link.TargetNodeId);
						}
					}
				}

				mainLog.InfoFormat("Filter RemoveTransitiveLinksFromPureTargets finished. Removed links: {0}", counter);
			}

			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase, TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}
		}

		/// <summary>
		/// Runs three removal passes over the same manager. Each pass re-reads the pending links,
		/// so later passes see what earlier ones removed.
		/// </summary>
		sealed class RemoveByTransitiveConnection : INewLinksFilterEx, ITopologyPhaseActionInit
		{
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (RemoveByTransitiveConnection).Name));
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager)
			{
				Filter(nodeRepository, newLinksManager, new EmptyDataContainer());
			}

			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager, IDataContainer container)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				
				// A new pure-targets filter runs through its two-argument overload. It gets its
				// own empty container and, with no Initialize call, the empty logging
				// configuration.
				Layer2CamBasedLinksFilter.RemoveTransitiveLinksFromPureTargets().Filter(nodeRepository, newLinksManager);
				// The second and third passes use the passed container, so they share one cached
				// ITransitiveLinkManager.
				RemoveTransitiveLinksViaPathCoveredByDirectLinks(nodeRepository, newLinksManager, container);
				RemoveTransitiveLinksFromTargetsWithCamTable(nodeRepository, newLinksManager, container);
	
                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			/// <summary>
			/// Removes a cam link S→T when S has, on the same known port, a cam link that is also a
			/// direct link to some host, and the manager reports S, that host and T as transitively
			/// connected.
			/// </summary>
			private void RemoveTransitiveLinksViaPathCoveredByDirectLinks(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager, IDataContainer container)
			{
				var mainLog = Layer2CamBasedLinksFilter.mainLog;
				mainLog.InfoFormat("Starting filter RemoveByTransitiveConnection.RemoveTransitiveLinksViaPathCoveredByDirectLinks.");

				// Re-reads the manager after the first pass, so links already removed are not
				// considered.
				var nodesWithNewLinks = newLinksManager.GetNodes().ToArray();
				var newNodeLinksEnumerables =
					nodesWithNewLinks.Select(it => newLinksManager.GetLinksForNode(it));

				var allLayer2CamLinks = newNodeLinksEnumerables.SelectMany(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>()).ToArray();
				mainLog.InfoFormat("Input links: {0}", allLayer2CamLinks.Length);

				// links grouped by target
				var linksGrouped = 
					allLayer2CamLinks
						.GroupBy(it => it.TargetNodeId);


				// Ordered source-target pairs of every Layer2DirectLinkTo link in the repository;
				// a pair A→B does not match B→A.
				var directLinks = new HashSet<Tuple<NID, NID>>();
                nodeRepository.AllNodes().SelectMany(it => it.GetLinksOfType<Layer2DirectLinkTo>()).Select(it => Tuple.Create(it.SourceNodeId, it.TargetNodeId))
                              .ForEachItem(it => directLinks.Add(it));

				// Maps a node and a known port to the targets of cam links on that port that are
				// also direct links.
				var fromSrcToDestViaPort = new MultiDictionary<NodePort, NID>();
                allLayer2CamLinks
                    .Where(it => !it.SourcePort.IsUnknown())
                    .Where(it => directLinks.Contains(Tuple.Create(it.SourceNodeId, it.TargetNodeId)))
                    .ForEachItem(it => fromSrcToDestViaPort.Add(new NodePort(it.SourceNodeId, it.SourcePort), it.TargetNodeId));


				var directLinksConnections = Layer2CamBasedLinksFilter.CreateDirectLinkManager(nodeRepository, container);

				int counter = 0;
				foreach(var x in linksGrouped)
				{					
					var targetId = x.Key;
					foreach(var link in x)
					{
						var sourceId = link.SourceNodeId;
						var sourcePort = link.SourcePort;
						// The hosts reached from the same source port. These can include T itself
						// when S→T is a direct link.
						var hostsViaPort = fromSrcToDestViaPort.GetValuesForKey(new NodePort(sourceId, sourcePort));
						
						var hasHostConnectedDirectly = hostsViaPort.Any(it => directLinksConnections.AreTransitivelyConnected(sourceId, it, targetId));
						if (hasHostConnectedDirectly)
						{
							var newLinksManagerForSourceNode = newLinksManager.GetLinksForNode(sourceId);
							newLinksManagerForSourceNode.Links.RemoveLink(link);
                            counter++;
						}
					}

				}

				mainLog.InfoFormat("Filter RemoveByTransitiveConnection.RemoveTransitiveLinksViaPathCoveredByDirectLinks finished. Removed links: {0}", counter);
			}

			/// <summary>
			/// Applies only to targets that are themselves cam sources. Drops S→T when the manager
			/// reports S, a host behind S's port and one of T's own pending cam targets as
			/// transitively connected.
			/// </summary>
			private void RemoveTransitiveLinksFromTargetsWithCamTable(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager, IDataContainer container)
			{
				var mainLog = Layer2CamBasedLinksFilter.mainLog;
				mainLog.InfoFormat("Starting filter RemoveByTransitiveConnection.RemoveTransitiveLinksFromTargetsWithCamTable.");

				// Re-reads the manager after the first two passes.
				var nodesWithNewLinks = newLinksManager.GetNodes().ToArray();
				var newNodeLinksEnumerables =
					nodesWithNewLinks.Select(it => newLinksManager.GetLinksForNode(it));
            
				var allLayer2CamLinks = newNodeLinksEnumerables.SelectMany(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>()).ToArray();
				var sourceCamNodes = allLayer2CamLinks.Select(it => it.SourceNodeId).ToReadOnlySet();
				// links grouped by target, only targets which are also sources
				var linksGrouped = 
					allLayer2CamLinks
						.GroupBy(it => it.TargetNodeId).Where(it => sourceCamNodes.Contains(it.Key));


				var directLinks = new HashSet<Tuple<NID, NID>>();
                nodeRepository.AllNodes().SelectMany(it => it.GetLinksOfType<Layer2DirectLinkTo>()).Select(it => Tuple.Create(it.SourceNodeId, it.TargetNodeId))
                              .ForEachItem(it => directLinks.Add(it));

				var fromSrcToDestViaPort = new MultiDictionary<NodePort, NID>();
                allLayer2CamLinks
                    .Where(it => !it.SourcePort.IsUnknown())
                    .Where(it => directLinks.Contains(Tuple.Create(it.SourceNodeId, it.TargetNodeId)))
                    .ForEachItem(it => fromSrcToDestViaPort.Add(new NodePort(it.SourceNodeId, it.SourcePort), it.TargetNodeId));

                
                // Unlike the previous pass, port-to-port links of all repository nodes also feed
                // the map, adding to the hosts considered per port.
                nodeRepository.AllNodes().SelectMany(it => it.GetLinksOfType<Layer2PortToPortLinkTo>())
					.ForEachItem(it => fromSrcToDestViaPort.Add(new NodePort(it.SourceNodeId, it.SourcePort), it.TargetNodeId));

				var directLinksConnections = Layer2CamBasedLinksFilter.CreateDirectLinkManager(nodeRepository, container);
				foreach(var x in linksGrouped)
				{
					var targetId = x.Key;
					foreach(var link in x)
					{
						var sourceId = link.SourceNodeId;
						var sourcePort = link.SourcePort;
						var hostsViaPort = fromSrcToDestViaPort.GetValuesForKey(new NodePort(sourceId, sourcePort));

						// Lazy: re-read for each host, so it reflects removals made earlier in
						// this loop.
						var targetsOfCurrentTarget = newLinksManager.GetLinksForNode(targetId).Links.GetLinksOfType<Layer2CamBasedLinkTo>().Select(it => it.TargetNodeId);
						var hasHostConnectedDirectly = hostsViaPort.Any(it => targetsOfCurrentTarget.Any(it2 => directLinksConnections.AreTransitivelyConnected(sourceId, it, it2)));
						if (hasHostConnectedDirectly)
						{
							var newLinksManagerForSourceNode = newLinksManager.GetLinksForNode(sourceId);
							newLinksManagerForSourceNode.Links.RemoveLink(link);
						}
					}

				}

				mainLog.InfoFormat("Filter RemoveByTransitiveConnection.RemoveTransitiveLinksFromTargetsWithCamTable finished.");
			}

			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase, TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}

			/// <summary>
			/// Node-and-port key for the MultiDictionary. Equality compares both fields, but the
			/// hash uses only the node id, so all ports of one node share a hash while equal keys
			/// still hash alike.
			/// </summary>
			private sealed class NodePort : IEquatable<NodePort>
			{
				readonly NID NodeId;
				readonly Layer2PortInfo Port;

				public NodePort(NID nodeId, Layer2PortInfo port)
				{
					NodeId = nodeId;
					Port = port;
				}

				public bool Equals(NodePort other)
				{
					if (other == null) return false;
					return NodeId == other.NodeId && Port.Equals(other.Port);
				}

				public override bool Equals(object obj)
				{
					return Equals(obj as NodePort);
				}

				public override int GetHashCode()
				{
					return NodeId.GetHashCode();
				}

				public override string ToString()
				{
					return string.Format("Node: {0} Port: {1}", NodeId, Port.ToString());
				}
			}
		}

		/// <summary>
		/// Drops every cam link whose target node in the repository has at least one
		/// VirtualMachineToHostLinkTo link.
		/// </summary>
		sealed class RemoveNodesToVirtualMachine : INewLinksFilter, ITopologyPhaseActionInit
		{
			private static readonly Log log = new Log(string.Concat("ValteMex.Orion.Topology.Framework.LinkFilters.", typeof (RemoveNodesToVirtualMachine).Name));
			ILoggingConfiguration logCfg = LoggingConfiguration.CreateEmpty();
			public void Filter(INodeRepository nodeRepository, NewNodeLinksManager newLinksManager)
			{
                Layer2CamBasedLinksFilter.LogStart(log, GetType());

				var nodesWithNewLinks = newLinksManager.GetNodes().ToArray();
				var newNodeLinksEnumerables = 
					nodesWithNewLinks.Select(it => newLinksManager.GetLinksForNode(it));

				var allLayer2CamLinks = newNodeLinksEnumerables.SelectMany(it => it.Links.GetLinksOfType<Layer2CamBasedLinkTo>()).ToArray();

				// Distinct loads each target node from the repository only once.
				var nodesWithVirtualLink = 
					allLayer2CamLinks
					.Select(it =>  it.TargetNodeId).Distinct()
					.Select(it => nodeRepository.GetNodeById(it))
					.Where(it => it.GetLinksOfType<VirtualMachineToHostLinkTo>().AnyItems())
					.Select(it => it.Id)
					.ToReadOnlySet();
				
				var groupedNewLinks = 
					allLayer2CamLinks
					.GroupBy(it => it.TargetNodeId);
				var linksWhereTargetHasLinkToVirtualMachineNode = groupedNewLinks.Where(it => nodesWithVirtualLink.Contains(it.Key));

				// Flattening the matching groups yields exactly the links to those targets.
				foreach(var link in linksWhereTargetHasLinkToVirtualMachineNode.SelectMany(it => it))
				{
					var newLinksManagerForSourceNode = newLinksManager.GetLinksForNode(link.SourceNodeId);
					newLinksManagerForSourceNode.Links.RemoveLink(link);

                    if (log.IsVerboseEnabled && 
                        logCfg.LinksFiltering.IsEnabled && logCfg.LinksFiltering.Accept(nodeRepository.GetNodeById(link.SourceNodeId),  nodeRepository.GetNodeById(link.TargetNodeId), link))
						log.VerboseFormat("Link '{0}' because node '{1}' is virtual machine linked from host.", link.ToString(), link.TargetNodeId);								
				}

                Layer2CamBasedLinksFilter.LogEnd(log, GetType());
			}

			public void Initialize(TopologyConfiguration configuration, ITopologyPhase parentPhase, TopologyPhaseContext phaseContext)
			{
				logCfg = parentPhase.LoggingConfiguration;
			}
		}

        /// <summary>
        /// Get-or-create: the first caller with a given container builds a manager over the
        /// repository's Layer2PortToPortLinkTo links and registers it. Later callers with that
        /// container receive the same instance.
        /// </summary>
        private static ITransitiveLinkManager CreateDirectLinkManager(INodeRepository nodes, IDataContainer container)
        {
            var directLinkGraphManagerMaybe = container.GetValue<ITransitiveLinkManager>(DirectLinkGraphManagerKey);
            // IsNone means nothing is registered under the key yet.
            if (directLinkGraphManagerMaybe.IsNone)
            {
                var directLinksManager = TransitiveLinkManagerFactory.Create<Layer2PortToPortLinkTo>(nodes);
                container.Register(DirectLinkGraphManagerKey, directLinksManager);
                return directLinksManager;
            }
            return directLinkGraphManagerMaybe.Value;
        }

        /// <summary>
        /// Marks the start and end of each Filter run with an info message naming the concrete
        /// filter type.
        /// </summary>
        private static void LogStart(Log logger, Type type)
        {
            logger.Info("Starting link filter " + type.Name);
        }

        private static void LogEnd(Log logger, Type type)
        {
            logger.Info("Link filter " + type.Name + " finished");
        }
	}
}
