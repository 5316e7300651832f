/*
 * Flags a node as a virtual machine through a feature without data; the private constructor leaves
 * the static Instance as the single object.
 */
using System;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class VirtualMachine : IFeature, IEquatable<VirtualMachine>, IGetHash
    {
        public static readonly VirtualMachine Instance = new VirtualMachine();

        private VirtualMachine()
        {
        }

        #region IFeature Members

        public int FeatureID
        {
            // Fixed number that identifies this feature among a node's features.
            get { return 330; }
        }

        #endregion


        #region Equality & Hashing

        public override int GetHashCode()
        {
            // The constant hash is consistent with Equals, which treats any two instances as
            // equal.
            return 1;
        }

        public int GetHash()
        {
            return GetHashCode();
        }

        public bool Equals(VirtualMachine other)
        {
            if (other == null)
            {
                return false;
            }

            // Any non-null VirtualMachine matches, since there is no state.
            return true;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as VirtualMachine);
        }
        #endregion

        #region To

        public override string ToString()
        {
            return "Virtual machine";
        }

        #endregion

    }
}
