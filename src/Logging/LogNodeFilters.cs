/*
 * Supplies predicate builders for nodes, features and links. These include the constant accept-all
 * and reject-all filters that the other logging classes use as defaults, plus AND/OR combinators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Logging
{
	public static class LogNodeFilters
	{
		public static Func<INode, bool> OrNodeFilter(params Func<INode, bool>[] filters)
		{
			// With no filters, Any returns false, so an empty OR rejects every node.
			return dummy => filters.Any(it => it(dummy));
		}

		public static Func<INode, bool> AndNodeFilter(params Func<INode, bool>[] filters)
		{
			// With no filters, All returns true, so an empty AND accepts every node.
			return dummy => filters.All(it => it(dummy));
		}

		public static Func<INode, bool> AllNodes()
		{
			return dummy => true;
		}

		public static Func<INode, bool> NoNode()
		{
			return dummy => false;
		}

		public static Func<INode, bool> NodeWithFeature(int featureId)
		{
			return dummy => dummy.HasFeature(featureId);
		}

		public static Func<INode, bool> NodeWithFeatureValue<T>(T feature) where T : IEquatable<T>, IFeature
		{
			// HasFeature is checked first, so GetFeature is called only for nodes that carry the
			// feature. Its value is then compared with the given feature through IsEqual.
			return dummy => dummy.HasFeature(feature.FeatureID) && dummy.GetFeature<T>(feature.FeatureID).Value.IsEqual(feature);
		}

		public static Func<INode, bool> NodeWithId(NID id)
		{
			return dummy => dummy.Id == id;
		}

		public static Func<IFeature, bool> AllFeatures()
		{
			return dummy => true;
		}

		public static Func<IFeature, bool> NoFeature()
		{
			return dummy => false;
		}

		public static Func<IFeature, bool> SelectedFeatures(params int[] featureIds)
		{
			// The set is built once when the filter is created, not on each call.
			IReadOnlySet<int> vals = featureIds.ToReadOnlySet();
			return dummy => vals.Contains(dummy.FeatureID);
		}

		public static Func<ILinkTo, bool> NoLinks()
		{
			return dummy => false;
		}

		public static Func<ILinkTo, bool> AllLinks()
		{
			return dummy => true;
		}
		
		public static Func<ILinkTo, bool> LinksOfType(Type linkType)
		{
			// IsAssignableFrom also matches subclasses and implementers, so passing an interface
			// or base type selects every link deriving from it.
			return dummy => linkType.IsAssignableFrom(dummy.GetType());
		}
	}

}
