/*
 * A node feature wrapping an NString with equality, hashing and text delegated to it. TryCreate
 * returns null when NString.Create does, and the nested validators either pass items through or
 * reject those whose underlying string is shorter than a minimum.
 */
using System;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
	public sealed class Sysname : IEquatable<Sysname>, IFeature, IGetHash
	{
		public int FeatureID
		{
			get
			{
				return NodeFeatures.Sysname;
			}
		}

		public static Sysname TryCreate(string input) 
		{
			var nString = NString.Create(input);
			if (nString == null)
			{
				return null;
			}
			return new Sysname(nString);
		}

		private Sysname(NString value) { this.Value = value; }

		public override int GetHashCode() { return Value.GetHashCode(); }

		/// <summary>
		/// Returns the same value as GetHashCode.
		/// </summary>
		public int GetHash() { return GetHashCode(); }

		public bool Equals(Sysname other) 
		{
			if (other == null)
				return false;
			return Value.Equals(other.Value);
		}

		public override bool Equals(object obj) 
		{
			return Equals(obj as Sysname);
		}

		public override string ToString() 
		{
			return Value.ToString();
		}

		private readonly NString Value;

		public static IValidator<Sysname> CreateEmptyValidator()
		{
			return new EmptyValidator();
		}

		public static IValidator<Sysname> CreateValidatorByLength(int minLength)
		{
			return new ValidatorByLength(minLength);
		}
		
		private sealed class EmptyValidator : IValidator<Sysname> 
		{
			public Sysname Check(Sysname item) { return item; }
		}

		private sealed class ValidatorByLength : IValidator<Sysname>
		{
			public ValidatorByLength(int minLength)
			{
				this.minLength = minLength;
			}
			/// <summary>
			/// A null item stays null; example: with minLength 4, an item of length 3 is rejected
			/// and logged at debug level, and one of length 4 is returned.
			/// </summary>
			public Sysname Check(Sysname item)
			{
				if (item == null)
				{
					return null;
				}
				if (item.Value.Value.Length < minLength)
				{
					log.DebugFormat("Input Sysname {0} rejected because of insufficient length. Required length is {1}.", item, minLength);
					return null;
				}
				return item;
			}
			private static ValteMex.Logging.Log log = new ValteMex.Logging.Log();
			private readonly int minLength;
		}
	}
}
