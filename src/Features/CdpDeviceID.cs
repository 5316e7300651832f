/*
 * Wraps an NString and delegates equality, hashing and text to it. TryCreate returns null when
 * NString.Create gives null, and two nested validators either pass items through unchanged or
 * reject those whose underlying string is too short.
 */
using System;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
	public sealed class CdpDeviceID : IEquatable<CdpDeviceID>, IGetHash
	{
		/// <summary>
		/// Returns null instead of throwing, so callers must check the result.
		/// </summary>
		public static CdpDeviceID TryCreate(string input) 
		{
			var nString = NString.Create(input);
			if (nString == null)
			{
				return null;
			}
			return new CdpDeviceID(nString);
		}

		private CdpDeviceID(NString value) { this.Value = value; }

		public override int GetHashCode() { return Value.GetHashCode(); }
		public int GetHash() { return GetHashCode(); }

		public bool Equals(CdpDeviceID other) 
		{
			if (other == null)
				return false;
			return Value.Equals(other.Value);
		}

		public override bool Equals(object obj) 
		{
			return Equals(obj as CdpDeviceID);
		}

		public override string ToString() 
		{
			return Value.ToString();
		}

		private readonly NString Value;

		public static IValidator<CdpDeviceID> CreateEmptyValidator()
		{
			return new EmptyValidator();
		}

		public static IValidator<CdpDeviceID> CreateValidatorByLength(int minLength)
		{
			return new ValidatorByLength(minLength);
		}
		
		private sealed class EmptyValidator : IValidator<CdpDeviceID> 
		{
			public CdpDeviceID Check(CdpDeviceID item) { return item; }
		}

		private sealed class ValidatorByLength : IValidator<CdpDeviceID>
		{
			public ValidatorByLength(int minLength)
			{
				this.minLength = minLength;
			}
			/// <summary>
			/// A null item stays null; example: with minLength 3, an item of length 2 is rejected
			/// and logged as verbose, and one of length 3 is returned.
			/// </summary>
			public CdpDeviceID Check(CdpDeviceID item)
			{
				if (item == null)
				{
					return null;
				}
				if (item.Value.Value.Length < minLength)
				{
					log.VerboseFormat("Input CdpDeviceID {0} rejected because of insufficient length. Required length is {1}.", item, minLength);
					return null;
				}
				return item;
			}
			private static ValteMex.Logging.Log log = new ValteMex.Logging.Log();
			private readonly int minLength;
		}
	}
}
