/*
 * A node feature for a positive integer id with value equality; both TryCreate overloads return
 * null for input they reject.
 */
using System;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
	public sealed class NodeID : IEquatable<NodeID>, IFeature, IGetHash
	{
		public int FeatureID
		{
			get
			{
				return NodeFeatures.NodeID;
			}
		}

		/// <summary>
		/// Example: "42" gives id 42; "0", "-3" and "abc" give null.
		/// </summary>
		public static NodeID TryCreate(string nodeID)
		{
			int intId;
			if (System.Int32.TryParse(nodeID, out intId))
			{
				return TryCreate(intId);
			}
			return null;
		}
		
		/// <summary>
		/// Zero and negative ids are rejected, so Value is always at least 1.
		/// </summary>
		public static NodeID TryCreate(int nodeID) 
		{
			if (nodeID <= 0)
				return null;
			return new NodeID(nodeID);
		}

		public int Value { get { return value; } }

		private NodeID(int value) { this.value = value; }

		/// <summary>
		/// An int's hash is its own value, so id 5 hashes to 10.
		/// </summary>
		public override int GetHashCode() { return value.GetHashCode() << 1; }
		public int GetHash() { return GetHashCode(); }

		public bool Equals(NodeID other) 
		{
			if (other == null)
				return false;
			return value == other.value;
		}

		public override bool Equals(object obj) 
		{
			return Equals(obj as NodeID);
		}

		public override string ToString() { return value.ToString(); }

		private readonly int value;
	}
}
