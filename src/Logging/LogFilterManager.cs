/*
 * Resolves named filter predicates by looking up a registered factory and asking it for a node,
 * feature or link filter. The three lookup methods follow the same pattern. An unknown factory, a
 * null result from the factory or an exception it throws is logged as an error and replaced by a
 * predicate that rejects everything, so callers get a usable delegate instead of a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Logging;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Common;

namespace ValteMex.Orion.Topology.Framework.Logging
{
	public sealed class LogFilterManager : ILogFilterFactoryManager
	{
		private static readonly Log log = new Log();
		/// <summary>
		/// Keyed by each factory's UniqueName, ignoring case, so factory names in configuration may
		/// differ in case from the registered names.
		/// </summary>
		private readonly Dictionary<string, ILogFilterFactory> factoriesByName;

		public LogFilterManager(IEnumerable<ILogFilterFactory> factories)
		{
			// ToDictionary throws if two factories share a UniqueName, even one differing only in
			// case, so construction fails on duplicates rather than keeping one.
			factoriesByName = factories
				.ToDictionary(it => it.UniqueName, StringComparer.OrdinalIgnoreCase);
		}

		public Func<INode, bool> GetNodeFilter(string factoryName, string filterName, string filterParameters)
		{
			var factory = factoriesByName.GetValueOrNull(factoryName);

			if (factory == null)
			{
				log.ErrorFormat("Cannot find filter factory with name {0}. Default node filter returned.", factoryName);
				return LogNodeFilters.NoNode();
			}

			// Only the retrieval call is guarded. Exceptions raised later, when the returned
			// predicate is evaluated, are not caught here.
			try
			{
				var fce = factory.GetNodeFilter(filterName, filterParameters);

				if (fce == null)
				{
					log.ErrorFormat("Cannot find filter with name {0} inside factory {1}. Default node filter returned.",
					                filterName, factoryName);
					// Falling back to the reject-all predicate means a misconfigured filter
					// excludes every node.
					return LogNodeFilters.NoNode();
				}
				return fce;
			}
			catch (Exception ex)
			{
				log.Error(String.Format("Error while retrieving filter {0} from factory {1}. Default node filter returned.",
				                        filterName, factoryName), ex);
				return LogNodeFilters.NoNode();
			}
		}

		public Func<IFeature, bool> GetFeatureFilter(string factoryName, string filterName, string filterParameters)
		{
			var factory = factoriesByName.GetValueOrNull(factoryName);
			if (factory == null)
			{
				log.ErrorFormat("Cannot find filter factory with name {0}. Default feature filter returned.", factoryName);
				return LogNodeFilters.NoFeature();
			}

			try
			{
				var fce = factory.GetFeatureFilter(filterName, filterParameters);

				if (fce == null)
				{
					log.ErrorFormat("Cannot find filter with name {0} inside factory {1}. Default feature filter returned.",
					                filterName, factoryName);
					return LogNodeFilters.NoFeature();
				}
				return fce;
			}
			catch (Exception ex)
			{
				log.Error(String.Format("Error while retrieving filter {0} from factory {1}. Default feature filter returned.",
				                        filterName, factoryName), ex);
				return LogNodeFilters.NoFeature();
			}
		}

		public Func<ILinkTo, bool> GetLinkFilter(string factoryName, string filterName, string filterParameters)
		{
			var factory = factoriesByName.GetValueOrNull(factoryName);
			if (factory == null)
			{
				log.ErrorFormat("Cannot find filter factory with name {0}. Default link filter returned.", factoryName);
				return LogNodeFilters.NoLinks();
			}

			try
			{
				var fce = factory.GetLinkFilter(filterName, filterParameters);

				if (fce == null)
				{
					log.ErrorFormat("Cannot find filter with name {0} inside factory {1}. Default link filter returned.",
					                filterName, factoryName);
					return LogNodeFilters.NoLinks();
				}
				return fce;
			}
			catch (Exception ex)
			{
				log.Error(
					String.Format("Error while retrieving filter {0} from factory {1}. Default link filter returned.",
					              filterName, factoryName), ex);
				return LogNodeFilters.NoLinks();
			}
		}
	}
}
