/*
 * Writes dictionary entries, sequence items and a node's features as text lines through a logging
 * action supplied by the caller.
 */
using System;
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Engine;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Logging
{
	public static class LogHelper
	{
		public static void WriteDictionary<TKey, TValue>(IDictionary<TKey, TValue> dict, Action<string> logFunc)
		{
			foreach (var item in dict)
			{
				logFunc(String.Format("'{0}' => '{1}'", item.Key, item.Value));
			}
		}

		public static void WriteSequence<T>(IEnumerable<T> items, Action<string> logFunc)
		{
			foreach (var item in items)
			{
				logFunc(item.ToString());
			}
		}

		public static void WriteNode(INode node, Func<INode,bool> nodeFilter, Func<IFeature, bool> featureFilter, Action<string> logFunc)
		{
			// A rejected node produces no output at all, not even its ID.
			if (!nodeFilter(node))
				return;
			
			logFunc("Node ID:" + node.Id );

			var features = node.GetFeatures();
			
			// Sorting by FeatureID keeps the output order stable however the node stores its
			// features. The feature filter then skips individual entries.
			foreach (var it in features.OrderBy(it => it.FeatureID))
			{
				if (!featureFilter(it))
				{
					continue;
				}

				var name = it.GetType().Name;
				var value = it as IFeatureFormatter;
				logFunc("Feature: " + name + " (ID " + it.FeatureID + ")");

				// Features implementing IFeatureFormatter may emit several lines through
				// FormatForLog. Others get a single ToString line.
				if (value != null)
				{
					value.FormatForLog().ForEachItem(logFunc);
				}
				else
				{
					logFunc(it.ToString());
				}
			}
		}
	}
}
