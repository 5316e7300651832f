/*
 * Flags a node as a virtual host with a feature that carries no data. Its only instance is the
 * public Instance field, and all instances compare equal with a constant hash.
 */
using System;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class VirtualHost : IFeature, IEquatable<VirtualHost>, IGetHash
    {
        public static readonly VirtualHost Instance = new VirtualHost();

        private VirtualHost()
        {
        }

        #region IFeature Members

        public int FeatureID
        {
            // Fixed number that identifies this feature among a node's features.
            get { return 340; }
        }

        #endregion

        #region Equality & Hashing

        public override int GetHashCode()
        {
            return 1;
        }

        public int GetHash()
        {
            return GetHashCode();
        }

        public bool Equals(VirtualHost other)
        {
            if (other == null)
            {
                return false;
            }

            // Nothing to compare, so every non-null VirtualHost is equal.
            return true;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as VirtualHost);
        }
        #endregion

        #region To

        public override string ToString()
        {
            return "Virtual host";
        }

        #endregion
    }
}
