/*
 * Decides whether a link between two nodes is accepted by applying separate predicates to the
 * start node, the end node and the link itself.
 */
using System;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Logging
{
	public sealed class LoggingFilterLinksFiltering
	{
		private Func<INode, bool> StartNodeFilter { get; set; }
		private Func<INode, bool> EndNodeFilter { get; set; }
		private Func<ILinkTo, bool> LinkFilter { get; set; }
		public bool IsEnabled { get; private set; }

		public static LoggingFilterLinksFiltering CreateDisabled()
		{
			return Create(null, null, null);
		}

		public static LoggingFilterLinksFiltering Create(Func<INode, bool> startNodeFilter, Func<INode, bool> endNodeFilter,
		                                                 Func<ILinkTo, bool> linkFilter)
		{
			// Unlike LoggingFilter, all three predicates must be given to enable it. If any one is
			// null, the instance is disabled and Accept returns false for every input.
			bool isEnabled = startNodeFilter != null && endNodeFilter != null && linkFilter != null;
			return new LoggingFilterLinksFiltering(isEnabled, startNodeFilter ?? LogNodeFilters.NoNode(),
			                                       endNodeFilter ?? LogNodeFilters.NoNode(), linkFilter ?? LogNodeFilters.NoLinks());
		}

		private LoggingFilterLinksFiltering(bool isEnabled, Func<INode, bool> startNodeFilter, Func<INode, bool> endNodeFilter,
		                                    Func<ILinkTo, bool> linkFilter)
		{
			IsEnabled = isEnabled;
			StartNodeFilter = startNodeFilter;
			EndNodeFilter = endNodeFilter;
			LinkFilter = linkFilter;
		}

		public bool Accept(INode startNode, INode endNode, ILinkTo link)
		{
			if (!IsEnabled)
				return false;
			// Evaluation short-circuits left to right, so EndNodeFilter and LinkFilter run only
			// when the earlier checks pass.
			return StartNodeFilter(startNode) && EndNodeFilter(endNode) && LinkFilter(link);
		}
	}
}
