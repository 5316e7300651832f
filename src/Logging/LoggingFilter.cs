/*
 * Bundles node, feature and link predicates with a flag that says whether logging is on, and
 * replaces any missing predicate with a reject-all default.
 */
using System;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Logging
{
	public sealed class LoggingFilter
	{
		public static LoggingFilter CreateDisabled()
		{
			return Create(null, null, null);
		}

		public static LoggingFilter Create(Func<INode, bool> nodeFilter, Func<IFeature, bool> featureFilter)
		{
			return Create(nodeFilter, featureFilter, null);
		}

		public static LoggingFilter Create(Func<INode, bool> nodeFilter, Func<IFeature, bool> featureFilter,
			Func<ILinkTo, bool> linkFilter)
		{
			// The filter is enabled as soon as any one predicate is given. For example,
			// Create(nodeFilter, null) is enabled, but its feature filter rejects every feature
			// and its link filter every link.
			bool isEnabled = nodeFilter != null || featureFilter != null || linkFilter != null;
			return new LoggingFilter(isEnabled, nodeFilter ?? LogNodeFilters.NoNode(), featureFilter ?? LogNodeFilters.NoFeature(),
				linkFilter ?? LogNodeFilters.NoLinks());
		}

		public Func<INode, bool> NodeFilter { get; private set; }

		public Func<IFeature, bool> FeatureFilter { get; private set; }

		public Func<ILinkTo, bool> LinkFilter { get; private set; }

		public bool IsEnabled { get; private set; }

		private LoggingFilter(bool isEnabled, Func<INode, bool> nodeFilter, Func<IFeature, bool> featureFilter,
		                      Func<ILinkTo, bool> linkFilter)
		{
			// These checks pass whenever the constructor is reached through Create, because every
			// null is replaced by a default first.
			ParameterCheck.IsNotNull(nodeFilter, "nodeFilter");
			ParameterCheck.IsNotNull(featureFilter, "featureFilter");
			ParameterCheck.IsNotNull(linkFilter, "linkFilter");

			IsEnabled = isEnabled;
			NodeFilter = nodeFilter;
			FeatureFilter = featureFilter;
			LinkFilter = linkFilter;
		}
	}
}
