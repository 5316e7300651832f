/*
 * Wraps system description text as a node feature compared by its NString value. TryCreate turns
 * raw input into an instance and returns null when NString.Create does. Nested validators let
 * callers filter descriptions afterwards. One passes everything through, and the other drops
 * descriptions shorter than a minimum length. Validators take and return instances, with null
 * meaning rejected.
 */
using System;
using ValteMex.Logging;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class SysDescription : IEquatable<SysDescription>, IFeature, IGetHash
    {
        private readonly NString _value;

        public int FeatureID
        {
            // Fixed number that identifies this feature among a node's features.
            get { return 350; }
        }

        public static SysDescription TryCreate(string input)
        {
            var nstring = NString.Create(input);
            // A null from NString.Create is passed on, so callers get null instead of an instance.
            if (nstring == null)
            { 
                return null; 
            }
            
            return new SysDescription(nstring);
        }

        private SysDescription(NString value)
        {
            _value = value;
        }

        #region Equality & Hashing

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public int GetHash()
        {
            return GetHashCode();
        }

        public bool Equals(SysDescription other)
        {
            if (other == null)
            {
                return false;
            }

            return _value.Equals(other._value);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SysDescription);
        }
        #endregion

        #region ToString
        public override string ToString()
        {
            return _value.ToString();
        }
        #endregion

        #region CEs

        public static IValidator<SysDescription> CreateEmptyValidator()
        {
            return new EmptyValidator();
        }

        private sealed class EmptyValidator : IValidator<SysDescription>
        {
            public SysDescription Check(SysDescription item)
            {
                // Returns the input unchanged, including null.
                return item;
            }
        }

        public static IValidator<SysDescription> CreateValidatorByLength(int minLength)
        {
            return new ValidatorByLength(minLength);
        }

        private sealed class ValidatorByLength : IValidator<SysDescription>
        {
            /// <summary>
            /// Static, so all length validators share one logger.
            /// </summary>
            private static Log log = new Log();
            private readonly int _minLength;

            public ValidatorByLength(int minLength)
            {
                _minLength = minLength;
            }

            public SysDescription Check(SysDescription item)
            {
                // Null stays null, so the validator can follow TryCreate without an extra check.
                if (item == null)
                {
                    return null;
                }

                // Reads the private wrapped string directly, which a nested class may do. With
                // minimum 5, "abc" is rejected and logged; zero or a negative minimum accepts
                // every non-null item.
                if (item._value.Value.Length < _minLength)
                {
                    log.DebugFormat("Input SysDescription {0} rejected because of insufficient length. Required length is {1}.", item, _minLength);
                    return null;
                }

                return item;
            }
        }

        #endregion
    }
}
