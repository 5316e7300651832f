/*
 * Marks a node as a proxy by carrying a feature that holds no data. The only instance is reached
 * through Instance, and any two instances compare equal.
 */
using System;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class ProxyNode : IFeature, IEquatable<ProxyNode>, IGetHash
    {
        /// <summary>
        /// Created once when the type initializes; the private constructor prevents any other
        /// instance.
        /// </summary>
        private static readonly ProxyNode instance = new ProxyNode();

        private ProxyNode()
        {
        }

        public static ProxyNode Instance
        {
            get { return instance; }
        }

        #region IFeature Members

        public int FeatureID
        {
            // Fixed number that identifies this feature among a node's features.
            get { return 320; }
        }

        #endregion

        #region Equality & Hashing

        public bool Equals(ProxyNode other)
        {
            if (other == null)
            {
                return false;
            }

            // No state to compare, so any non-null ProxyNode equals this one.
            return true;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ProxyNode);
        }

        public override int GetHashCode()
        {
            // The constant hash matches Equals, which treats all instances as equal.
            return 1;
        }

        public int GetHash()
        {
            return GetHashCode();
        }

        #endregion

        #region To

        public override string ToString()
        {
            return "Proxy node";
        }

        #endregion
    }
}
