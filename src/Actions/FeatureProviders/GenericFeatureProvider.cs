/*
 * Builds providers that give a node one feature, chosen by looking up the node's IP addresses in a
 * map that is built once from a source collection. CreateByIpAddressToOneFeature walks the items,
 * keeps the first feature seen for each IP and logs later features that differ. At lookup time the
 * private provider collects the distinct features for all of the node's addresses and warns when
 * more than one matches. It then sets the first feature only if the node does not already have it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValteMex.Logging;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Actions.FeatureProviders
{
    public static class GenericFeatureProvider
    {
        private static readonly Log log = new Log();

        #region Private classes

        /// <summary>
        /// Holds the IP-to-feature map built by the factory; IEquatable lets matches from several
        /// addresses collapse into distinct features.
        /// </summary>
        private sealed class GenericAddFeatureByIp<T>: IFeatureProvider
            where T: IFeature, IEquatable<T>
        {
            private static readonly Log log = new Log();

            private readonly Dictionary<IpAddress, T> ipToFeature;
            public GenericAddFeatureByIp(Dictionary<IpAddress, T> ipToFeature)
            {
                this.ipToFeature = ipToFeature;
            }

            public bool AddFeatures(INode node)
            {
                IpAddressList ipAddressList = node.GetFeature<IpAddressList>(NodeFeatures.IpAddressList).Value;

                
                IReadOnlySet<T> features = ipToFeature.GetDistinctValuesForKeys(ipAddressList);

                // Several matches mean the node's addresses point to different features, and the
                // one applied is whichever the set yields first.
                if ( features.Count > 1)
                {
                    log.WarnFormat("Found more than one feature '{0}' for node {1}.", typeof(T).Name, node.Id);

                    // The per-feature listing is only built when info logging is on.
                    if (log.IsInfoEnabled)
                    {
                        foreach (T feature in features)
                        {
                            log.Info(feature.ToString());
                        }
                    }
                }
                T firstFeature = features.FirstOrDefault();
                // With no match FirstOrDefault yields null for the class features the factory
                // supplies, so false is returned and the node is untouched.
                return firstFeature.IsNotNull() && node.SetFeatureIfMissing(firstFeature);
            }
        }

        

        #endregion


        public static IFeatureProvider CreateByIpAddressToOneFeature<T, TFeature>(
            IEnumerable<T> items,
            Func<T, IpAddress> addressGetFunc,
            Func<T, TFeature> featureGetFunc)
            where TFeature: class, IFeature, IEquatable<TFeature>
        {
            var ipToFeature = new Dictionary<IpAddress, TFeature>();

            foreach (T arpItem in items)
            {
                IpAddress ip = addressGetFunc(arpItem);
                TFeature feature = featureGetFunc(arpItem);

                // Items with a null IP or feature are skipped.
                if (ip != null && feature != null )
                {
                    // The first mapping wins: items (ip1,A), (ip1,B), (ip1,A) keep A, log one
                    // warning for B, and skip the repeated A silently.
                    if (ipToFeature.ContainsKey(ip) && !ipToFeature[ip].IsEqual(feature))
                    {
                        log.WarnFormat("IP address '{0}' is already mapped to feature '{1}'. Rejected value '{2}'.",
                            ip.ToString(), ipToFeature[ip].ToString(), feature.ToString());
                    }
                    else if (!ipToFeature.ContainsKey(ip))
                    {
                        ipToFeature.Add(ip, feature);
                    }

                }
            }
            return new GenericAddFeatureByIp<TFeature>(ipToFeature);
        }
    }

}
