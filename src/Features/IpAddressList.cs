/*
 * A node feature holding a hash set of IP addresses that can be merged from a duplicate node and
 * has a sum-based hash.
 */
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
	public sealed class IpAddressList : HashSetBasedFeature<IpAddress>, IFeatureMerge, IGetHash
	{
		public IpAddressList()
		{
		}

		public override int FeatureID
		{
			get
			{
				return NodeFeatures.IpAddressList;
			}
		}

		/// <summary>
		/// Reads both lists from the two nodes, not from this instance, and adds the duplicate's
		/// addresses to the existing node's list, returning AddRange's result.
		/// </summary>
		public bool Merge(INode existingNode, INode duplicate)
		{
			var existing = existingNode.GetFeature<IpAddressList>(FeatureID).Value;
			var newItems = duplicate.GetFeature<IpAddressList>(FeatureID).Value;

			return existing.AddRange(newItems);
		}

		public override string ToString()
		{
			return string.Join(", ", this);
		}

		public int GetHash()
		{
			return this.ComputeHashBySum();
		}
	}
}
