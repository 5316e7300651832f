/*
 * Builds a provider that copies CDP entry items onto nodes by matching IP addresses. The factory
 * files every entry of each item under that item's IP in a MultiDictionary. AddFeatures gathers
 * the entries for each of the node's IPs and merges them into its existing or new
 * CdpEntryItemList. The node is updated only when something was added.
 */
using System;
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.FeatureProviders
{
	public static class CdpEntryItemListFeatureProvider
	{
		public static IFeatureProvider CreateByNodeIdFeature<T>(
			IEnumerable<T> items, Func<T, IpAddress> ipGetFunc, Func<T, CdpEntryItemList> cdpFeature)
		{
			var ipToCdpEntry = new MultiDictionary<IpAddress, CdpEntryItem>();
			foreach (var item in items)
			{
				IpAddress ip = ipGetFunc(item);
				CdpEntryItemList cdpData = cdpFeature(item);
				// The key selector ignores the entry and returns the item's IP, so all of its
				// entries share one key. For example, IP A with entries E1 and E2 gives A → {E1,
				// E2}.
				ipToCdpEntry.AddRange(cdpData, _ => ip, it => it);
			}

			return new CdpDataFeatureProviderByIp(ipToCdpEntry);
		}

		private class CdpDataFeatureProviderByIp : IFeatureProvider
		{
			private readonly MultiDictionary<IpAddress, CdpEntryItem> _ipToEntry;

			public CdpDataFeatureProviderByIp(MultiDictionary<IpAddress, CdpEntryItem> ipToEntry)
			{
				_ipToEntry = ipToEntry;
			}

			public bool AddFeatures(INode node)
			{
				var ips = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;
				var cdp = node.GetFeature<CdpEntryItemList>(NodeFeatures.CdpEntryItemList);
				cdp = cdp.MakeIfNone(() => new CdpEntryItemList());

				bool changed = false;
				// The flag is combined with |= across IPs. An addition from any one address is
				// therefore still reported after later addresses add nothing.
				foreach (var ip in ips)
				{
					IReadOnlySet<CdpEntryItem> entries = _ipToEntry.GetValuesForKey(ip);
					if (entries.AnyItems())
					{
						changed |= cdp.Value.AddRange(entries);
					}
				}

				if (changed)
				{
					node.SetFeature(cdp.Value);
				}

				return changed;
			}
		}
	}
}
