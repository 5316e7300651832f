/*
 * A node feature holding a hash set of MAC addresses that can be merged from a duplicate node and
 * has a sum-based hash.
 */
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
	public sealed class MacAddressList : HashSetBasedFeature<MacAddress>, IFeatureMerge, IGetHash
	{
		public override int FeatureID
		{
			get
			{
				return NodeFeatures.MacAddressList;
			}
		}

		/// <summary>
		/// Both lists are read from the nodes, not from this instance, and the duplicate's
		/// addresses are added into the existing node's list.
		/// </summary>
		public bool Merge(INode existingNode, INode duplicate)
		{
			var existing = existingNode.GetFeature<MacAddressList>(FeatureID).Value;
			var newItems = duplicate.GetFeature<MacAddressList>(FeatureID).Value;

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
