/*
 * Computes a node topology by running the configured phases in ascending Order, each taking the
 * previous phase's output nodes as its input, with a single factory-made starting node seeding the
 * first phase. Each phase initializes its providers and lets the direct link providers grow new
 * nodes round by round until no round adds any. New nodes are checked by duplicate detectors both
 * before and after features are added; duplicates are merged into the existing node instead of
 * being kept. Links are then gathered from the providers, passed through the phase's filters and
 * written onto the nodes, with inverse links added where a link can be inverted. One GlobalContext
 * with the calculation id, node factory and settings is shared by every phase of a calculation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ValteMex.Logging;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine.Internals;
using ValteMex.Orion.Topology.Framework.Features;
using ValteMex.Orion.Topology.Framework.Logging;

namespace ValteMex.Orion.Topology.Framework.Engine
{
	/// <summary>
	/// Holds no instance state; all the work is done by static helpers that receive the
	/// configuration and context as arguments.
	/// </summary>
	public sealed class TopologyEngine
	{
		public static TopologyEngine Create()
		{
			return new TopologyEngine();
		}

		/// <summary>
		/// Wraps each phase in an InternalTopologyPhase, cleans up the providers, creates the
		/// starting node and folds it through the phases, so the nodes returned by one phase are
		/// the input of the next.
		/// </summary>
		public Result CalculateTopology(TopologyConfiguration configuration)
		{
			// The id tags the start and end log lines and is stored in the context so a run can be
			// traced across every log category.
			var calculationId = Guid.NewGuid();
			LogForAllLoggers($"Topology calculation '{calculationId}' start.");
			var sw = Stopwatch.StartNew();
			var context = CreateContext(calculationId, configuration);
			// LINQ OrderBy is stable, so phases with equal Order keep their configured sequence.
			var phases = configuration.Phases
				.OrderBy(it => it.Order)
				.Select(it => new InternalTopologyPhase(it, configuration))
				.ToArray();
			configuration.CleanUpProviders();
			var startingNode = configuration.NodeFactory.Create();
			// The starting node is the only input of the first phase, so every node of the first
			// phase is reached from it by the link providers.
			IEnumerable<INode> resultNodes = new List<INode> { startingNode };
			foreach (var topologyPhase in phases)
			{
				resultNodes = ProcessPhase(configuration, context, topologyPhase, resultNodes);
			}

			// startingNode must not be included in the result
			resultNodes = resultNodes.Where(it => it.Id != startingNode.Id);
			LogForAllLoggers($"Topology calculation '{calculationId}' end. Elapsed time: {sw.Elapsed}");
			return new Result(resultNodes);
		}

		private static readonly Log log = new Log("ValteMex.Orion.Core.Topology.Calculation");
		private static readonly Log logNodes = new Log($"{typeof(TopologyEngine).FullName}.AddedNodes");
		private static readonly Log logAddingFeatures = new Log($"{typeof(TopologyEngine).FullName}.AddingFeatures");
		private static readonly Log logGeneratingLinks = new Log($"{typeof (TopologyEngine).FullName}.GeneratingLinks");
		private static readonly Log logFilteringLinks = new Log("ValteMex.Orion.Topology.Framework.LinkFilters");

		/// <summary>
		/// Writes the same line to all five loggers, so each log category shows where a calculation
		/// starts and ends.
		/// </summary>
		private static void LogForAllLoggers(string text)
		{
			Log[] allLoggers = { log, logNodes, logAddingFeatures, logGeneratingLinks, logFilteringLinks };
			foreach (var logger in allLoggers)
			{
				logger.Info(text);
			}
		}

		/// <summary>
		/// One context is built per calculation, and TopologySettings is built over
		/// configuration.Settings; the generation limits used later are read from it.
		/// </summary>
		private static GlobalContext CreateContext(Guid calculationId, TopologyConfiguration configuration)
		{
			return new GlobalContext(calculationId, configuration.NodeFactory, new TopologySettings(configuration.Settings));
		}

		/// <summary>
		/// Its values are set only in the constructor, so the context does not change during a
		/// calculation.
		/// </summary>
		private sealed class GlobalContext
		{
			public Guid CalculationID { get; private set; }
			public INodeFactory NodeFactory { get; private set; }
			public TopologySettings Settings { get; private set; }

			public GlobalContext(Guid calculationId, INodeFactory nodeFactory, TopologySettings settings)
			{
				CalculationID = calculationId;
				NodeFactory = nodeFactory;
				Settings = settings;
			}
		}

		/// <summary>
		/// Runs the phase's initializers with a TopologyPhaseContext over the input nodes, then
		/// actualizes every direct link provider with every input node, so providers know those
		/// nodes before SolveDirectLinks asks them for new ones, and finally calls the phase
		/// clean-up.
		/// </summary>
		private static IEnumerable<INode> ProcessPhase(TopologyConfiguration configuration, GlobalContext context, InternalTopologyPhase currentPhase, IEnumerable<INode> inputNodes)
		{
			log.InfoFormat("Starting phase '{0}'.", currentPhase.Phase.Name);
			var initializers = currentPhase.Phase.ProvidersWithInit;
			var phaseContext = new TopologyPhaseContext(inputNodes);
			foreach (var init in initializers)
			{
				init.Initialize(configuration, currentPhase.Phase, phaseContext);
			}

			var nodes = inputNodes;
			log.InfoFormat("Updating link providers in phase '{0}'.", currentPhase.Phase.Name);
			foreach (var node in nodes)
			{
				// first - actualize link providers for input nodes
				foreach (var dirLinkProvider in currentPhase.Phase.DirectLinkProviders)
				{
					dirLinkProvider.Actualize(node);
				}
			}
			log.InfoFormat("Link providers in phase '{0}' updated.", currentPhase.Phase.Name);
			nodes = SolveDirectLinks(configuration, currentPhase, nodes, context);
			log.InfoFormat("Phase '{0}' clean up.", currentPhase.Phase.Name);
			currentPhase.CleanUp();
			log.InfoFormat("Phase '{0}' finished.", currentPhase.Phase.Name);
			return nodes;
		}

		/// <summary>
		/// Generates the new nodes, collects links for all nodes, runs the filters in their
		/// configured order over that one link set, which each filter changes in place, then pulls
		/// in any node named by a surviving link but not yet present and writes the links onto the
		/// nodes.
		/// </summary>
		private static IEnumerable<INode> SolveDirectLinks(TopologyConfiguration config, InternalTopologyPhase currentPhase, IEnumerable<INode> inputNodes, GlobalContext context)
		{
			log.InfoFormat("Solving links in phase '{0}'.", currentPhase.Phase.Name);
			// generate new nodes
			var allNodes = GenerateNewNodes(currentPhase, inputNodes, context);
			currentPhase.CleanUpAfterNewNodesGenerated();
			// generate new links for old(input) and new nodes
			var nodeLinks = GenerateNewLinksToCurrentNodes(currentPhase.Phase, allNodes);
			// filter generated links
			log.InfoFormat("Filtering links in phase '{0}'.", currentPhase.Phase.Name);
			// The same container is passed to each extended filter of this phase in turn.
			var dataContainer = new ModifiableDataContainer();
			foreach (var filter in currentPhase.Phase.NewLinkFilters)
			{
				log.InfoFormat("Applying filter '{0}'.", filter);
				log.InfoFormat("Number of links before applying filter: {0}", nodeLinks.GetTotalLinksCount());
				// A filter implementing INewLinksFilterEx gets only the extended call, with the
				// data container; any other filter gets only the basic call.
				var filterEx = filter as INewLinksFilterEx;
				if (filterEx != null)
				{
					log.InfoFormat("Applying filter '{0}' with extended filtering.", filterEx);
					filterEx.Filter(config.NodeFactory, nodeLinks, dataContainer);
				}
				else
				{
					filter.Filter(config.NodeFactory, nodeLinks);
				}
				log.InfoFormat("Filter '{0}' finished.", filter);
				log.InfoFormat("Number of links after applying filter: {0}", nodeLinks.GetTotalLinksCount());
			}
			dataContainer = null;	// help garbage collector
			log.InfoFormat("Links in phase '{0}' filtered.", currentPhase.Phase.Name);

			// add connections from new links
			var currentNodesSet = new ImmutableHashSet<NID>(allNodes.Select(it => it.Id));
			// ToArray materializes the ids before allNodes is changed by the loop below.
			var newNodesIdSet = nodeLinks.GetNodes().Where(it => currentNodesSet.DoesNotContain(it)).ToArray();
			foreach (var newNodeId in newNodesIdSet)
			{
				allNodes.Add(config.NodeFactory.GetNodeById(newNodeId));
			}
			// Nodes appended above are included here, so their own links are written too; a null
			// entry means the node ended with no links and is skipped.
			foreach (var node in allNodes)
			{
				var nodeLink = nodeLinks.GetLinksForNode(node.Id);
				if (nodeLink != null)
				{
					AddConnections(config.NodeFactory, node, nodeLink.Links.GetLinks());
				}
			}
			log.InfoFormat("Links in phase '{0}' resolved.", currentPhase.Phase.Name);
			return allNodes;
		}

		// returns all nodes
		private static List<INode> GenerateNewNodes(InternalTopologyPhase currentPhase, IEnumerable<INode> inputNodes, GlobalContext context)
		{
			// Two separate copies are made: allNodes collects the result, while nodesToProcess
			// holds only the nodes whose neighbours are still to be asked for.
			var allNodes = new List<INode>(inputNodes);
			var nodesToProcess = new List<INode>(inputNodes);

			int iterationNumber = 1;
			log.InfoFormat("Starting new nodes generation in phase '{0}'.", currentPhase.Phase.Name);
			// as long as new nodes still come
			do
			{
				log.InfoFormat("Iteration: {0} Nodes to process: {1}", iterationNumber++, nodesToProcess.Count);
				// The round reads the previous list while accepted nodes go into a fresh one,
				// which becomes the next round's input.
				var curNodesToProcess = nodesToProcess;
				nodesToProcess = new List<INode>();

				// A new detector is made each round and reset for each input, so repeats are
				// counted only within one provider's run on one input.
				var repeatedNodeDetector = new RepeatedNodeDetector(context.Settings.MaxIdenticalHashesForNewNodes);

				foreach (var linkProvider in currentPhase.Phase.DirectLinkProviders)
				{
					log.InfoFormat("Link provider '{0}' is starting.", linkProvider);
					// The counter spans all inputs of this provider in this round and counts
					// duplicates too; once it passes the limit, each later input stops right after
					// its first new node.
					var newNodesGenerated = 0;
					foreach (var input in curNodesToProcess)
					{
						repeatedNodeDetector.Reset();
						while (true)
						{
							var newConnectedNode = linkProvider.GetNewNode(input);
							if (newConnectedNode.IsNone)
							{
								// no more nodes to generate - take another node
								break;
							}
							// A false result means the provider produced more identical nodes in a
							// row than the configured limit, so this input is abandoned.
							var hashCheck = repeatedNodeDetector.CheckNewNode(newConnectedNode.Value);
							if (hashCheck == false)
							{
								log.ErrorFormat("Link provider {0} generated {1} identical consecutive nodes. Stopping generation in order to prevent infinitive loop.", linkProvider, repeatedNodeDetector.AllowedRepeats);
								break;
							}
							newNodesGenerated++;
							if (newNodesGenerated > context.Settings.MaxNewNodesGeneratedByLinkProvider)
							{
								log.ErrorFormat("Link provider '{0}' generated more than '{1}' new nodes. Stopping generation in order to prevent infinite loops.", linkProvider, context.Settings.MaxNewNodesGeneratedByLinkProvider);
								break;
							}
							// test for identical node
							var foundIdentical = IsNodeDuplicate(currentPhase.DuplicateDetectors, context.NodeFactory, newConnectedNode.Value);
							if (foundIdentical.IsNotNull())
							{
								log.DebugFormat("New node {0} detected as duplicate before adding features.", newConnectedNode.Value.Id);
								ProcessDuplicate(currentPhase, linkProvider, context, newConnectedNode, foundIdentical);
								DoNodeCleanup(newConnectedNode.Value); // do cleanup on node, because it was not added
								// Continuing asks the same provider for its next node from the
								// same input.
								continue;
							}
							// add features - features must be added after the duplicity detection
							AddFeaturesToNode(currentPhase, context, newConnectedNode.Value); // in it there are possibly newly added nodes with incomplete features

							// Features added above may let a detector now match the node to an
							// existing one, so the check is repeated.
							foundIdentical = IsNodeDuplicate(currentPhase.DuplicateDetectors, context.NodeFactory, newConnectedNode.Value);
							if (foundIdentical.IsNotNull()) 
							{
								log.DebugFormat("New node {0} detected as duplicate.", newConnectedNode.Value.Id);
								ProcessDuplicate(currentPhase, linkProvider, context, newConnectedNode, foundIdentical);
								DoNodeCleanup(newConnectedNode.Value); // do cleanup on node, because it was not added
							}
							else
							{
								// Putting the node in nodesToProcess makes the next round ask the
								// providers for its neighbours.
								nodesToProcess.Add(newConnectedNode.Value);
								allNodes.Add(newConnectedNode.Value);
								log.DebugFormat("New node added: {0}", newConnectedNode.Value.Id);
								var curPhase = currentPhase.Phase;
								LogAddedNode(curPhase.LoggingConfiguration.AddedNode, newConnectedNode.Value);

								// actualize node in link provider
								foreach (var dirLinkProvider in curPhase.DirectLinkProviders)
								{
									dirLinkProvider.Actualize(newConnectedNode.Value);
								}
								// actualize DuplicateDetectors for new node
								ActualizeDuplicateDetectors(currentPhase.DuplicateDetectors, newConnectedNode.Value);
							}
						}
					}
					log.InfoFormat("Link provider '{0}' finished.", linkProvider);
				}
			} while (nodesToProcess.AnyItems());

			log.InfoFormat("Generation of new nodes in phase '{0}' finished.", currentPhase.Phase.Name);
			log.InfoFormat("Total count of nodes after generating: {0}.", allNodes.Count);

			return allNodes;
		}

		/// <summary>
		/// Only nodes implementing INodeCleanup do any work; for other nodes this does nothing.
		/// </summary>
		private static void DoNodeCleanup(INode node)
		{
			var nodeCleanup = node as INodeCleanup;
			if (nodeCleanup != null)
			{
				nodeCleanup.DoCleanup();
			}
		}

		/// <summary>
		/// Logs the rejected node, merges its features into the existing node, tells the provider
		/// which node replaced it, and then actualizes the detectors with the existing node, since
		/// the merge may have changed its features.
		/// </summary>
		private static void ProcessDuplicate(InternalTopologyPhase currentPhase, ILinkProvider linkProvider, GlobalContext context, Maybe<INode> newConnectedNode, INode existing)
		{
			LogAddedNode(currentPhase.Phase.LoggingConfiguration.AddedNode, newConnectedNode.Value);

			MergeDuplicate(existing, newConnectedNode.Value);
			linkProvider.RejectDuplicate(existing, newConnectedNode.Value);
			ActualizeDuplicateDetectors(currentPhase.DuplicateDetectors, existing);
		}

		/// <summary>
		/// Nothing is formatted unless verbose output is on for the added-nodes logger.
		/// </summary>
		private static void LogAddedNode(LoggingFilter loggingFilter, INode node)
		{
			if (logNodes.IsVerboseEnabled)
			{
				LogHelper.WriteNode(node, loggingFilter.NodeFilter, loggingFilter.FeatureFilter, logNodes.Verbose);
			}
		}

		/// <summary>
		/// Writes only when verbose output is on and the node passes the phase's node filter.
		/// </summary>
		private static void LogNodeWhileAddingFeatures(LoggingFilter loggingFilter, INode node, string message)
		{
			if (logAddingFeatures.IsVerboseEnabled)
			{
				if (loggingFilter.NodeFilter(node))
				{
					logAddingFeatures.Verbose(message);
					LogHelper.WriteNode(node, loggingFilter.NodeFilter, loggingFilter.FeatureFilter, logAddingFeatures.Verbose);
				}
			}
		}

		private static void ActualizeDuplicateDetectors(IEnumerable<IDuplicateDetector> duplicateDetectors, INode node)
		{
			foreach (var detector in duplicateDetectors)
				detector.Actualize(node);
		}

		// returns link sources
		private static NewNodeLinksManager GenerateNewLinksToCurrentNodes(ITopologyPhase currentPhase, List<INode> allNodes)
		{
			log.InfoFormat("Starting generate links in phase '{0}'.", currentPhase.Name);
			
			var allNodesStore = new NewNodeLinksManager();
			// pre-fill 
			allNodes.Select(it => new NewNodeLinks(it, new LinksStorage()))
				.ForEachItem(allNodesStore.AddNode);

			foreach (var provider in currentPhase.DirectLinkProviders)
			{
				log.InfoFormat("Generating links via provider '{0}'.", provider);
				var generatedLinks = 0;
				foreach (var node in allNodes)
				{
					var linksToCurrentNodes = provider.GetLinksToCurrentNodes(node);
					// Counts links across all nodes for this provider only; the figure is reset
					// for the next provider.
					generatedLinks += linksToCurrentNodes.Count();

					LogGeneratedLinks(currentPhase.LoggingConfiguration.GeneratingLinks, node, linksToCurrentNodes, provider);

					var allStorages = allNodesStore.GetLinksForNode(node.Id).Links;
					allStorages.AddRange(linksToCurrentNodes);
				}
				log.InfoFormat("Links via provider '{0}' generated. Number of generated links: {1}", provider, generatedLinks);
			}
			var filteredAllNodes = new NewNodeLinksManager();
			allNodesStore.GetLinkStorages().Where(it => !it.Links.IsEmpty()).ForEachItem(filteredAllNodes.AddNode);
			log.InfoFormat("Links in phase '{0}' generated.", currentPhase.Name);
			return filteredAllNodes;
		}

		/// <summary>
		/// Writes only when verbose output is on, the node has links and it passes the node filter;
		/// the links are further narrowed by the link filter.
		/// </summary>
		private static void LogGeneratedLinks(LoggingFilter loggingFilter, INode node, IEnumerable<ILinkTo> links, ILinkProvider linkProvider)
		{
			if (logGeneratingLinks.IsVerboseEnabled)
			{
				if (links.AnyItems() && loggingFilter.NodeFilter(node))
				{
					logGeneratingLinks.VerboseFormat("Link provider '{0}' generated following links from node '{1}':", linkProvider, node.Id);
					foreach (var linkTo in links.Where(loggingFilter.LinkFilter))
					{
						logGeneratingLinks.Verbose(linkTo);
					}
				}
			}
		}

		// creates links for input & output nodes from links between them
		private static void AddConnections(INodeRepository nodeRepository, INode sourceNode, IEnumerable<ILinkTo> linksTo)
		{
			// Example: a link from A to B is added to A; if it can be inverted, the inverted link
			// is added to node B, looked up by TargetNodeId.
			foreach (var linkTo in linksTo)
			{
				sourceNode.AddLinkTo(linkTo);
				var inversive = linkTo.CreateInverted();

				if (inversive.HasValue)
				{ // inverse feature to targetNode
					var targetNode = nodeRepository.GetNodeById(linkTo.TargetNodeId);
					targetNode.AddLinkTo(inversive.Value);
				}
			}
		}

		// Returns true if there is at least one feature added. All feature providers are evaluated if need.
		private static bool AddFeaturesToNode(InternalTopologyPhase phase, GlobalContext context, INode nodeInfo)
		{
			var didAddOverallFeature = false;
			var logFilter = phase.Phase.LoggingConfiguration.AddingFeatures;

			log.Debug("Starting add features to node " + nodeInfo.Id);
			// add feature providers as long as there are some features added (new nodes can be generated by first cycle)
			int iterationCounter = 1;
			bool didAddFeature;
			do
			{
				if (iterationCounter > context.Settings.MaxIterationForFeatureProviders)
				{
					log.ErrorFormat("Iteration limit {0} reached for adding features to node {1}. Stopping in order to prevent infinite loop.", context.Settings.MaxIterationForFeatureProviders, nodeInfo.Id);
					break;
				}
				iterationCounter++;
				didAddFeature = false;
				// add feature 
				foreach (var featureProvider in phase.FeatureProviders)
				{
					var addedFeatureByProvider = featureProvider.AddFeatures(nodeInfo);
					if (addedFeatureByProvider && logAddingFeatures.IsVerboseEnabled)
					{
						LogNodeWhileAddingFeatures(logFilter, nodeInfo, featureProvider.ToString());
					}
					// One provider adding a feature is enough to cause another round.
					didAddFeature |= addedFeatureByProvider;
				}
				didAddOverallFeature |= didAddFeature;
			} while (didAddFeature);
			return didAddOverallFeature;
		}

		// returns null if no duplicate is detected
		private static INode IsNodeDuplicate(IEnumerable<IDuplicateDetector> detectors, INodeRepository currentNodes, INode newNode)
		{
			foreach (var detector in detectors)
			{
				Maybe<NID> foundOrgNodeId = detector.DetectDuplicate(newNode);
				if (foundOrgNodeId.HasValue)
				{
					if (log.IsInfoEnabled)
					{
						log.InfoFormat("Found duplicate: existing node {0}, duplicate {1}, detector {2}", foundOrgNodeId.Value, newNode.Id, detector);
					}
					return currentNodes.GetNodeById(foundOrgNodeId.Value);
				}
			}
			return null;
		}

		// merge one node into existing node
		private static void MergeDuplicate(INode existing, INode duplicate)
		{
			var dupFeatures = duplicate.GetFeatures();
			foreach (IFeature dupFeature in dupFeatures)
			{
				if (!existing.HasFeature(dupFeature.FeatureID))
				{
					existing.SetFeature(dupFeature);
					continue;
				}

				var featureMerge = dupFeature as IFeatureMerge;
				if (featureMerge == null)
				{
					var existingFeature = existing.GetFeature<IFeature>(dupFeature.FeatureID);
					// use existing
					if (!existingFeature.Value.Equals(dupFeature))
					{
						log.WarnFormat("Node {0} already contains feature {1}. Current value {2}. Proposed value {3}.", existing.Id, dupFeature.GetType().Name, existingFeature.Value.ToString(), dupFeature.ToString());
					}
				}
				else
				{
					featureMerge.Merge(existing, duplicate);
				}
			}
		}

		/// <summary>
		/// Writes memory figures and then counters from PerformanceStats to the main log; calls to
		/// it run only when DEBUG is defined.
		/// </summary>
		[Conditional("DEBUG")]
		private static void WritePerformanceStats()
		{
			log.Info("Current memory state:");
			LogHelper.WriteSequence(PerformanceStats.GetMemoryInfo(), log.Info);
			log.Info("Counters:");
			LogHelper.WriteDictionary(PerformanceStats.GetCounters(), log.Info);
		}
	}
}
