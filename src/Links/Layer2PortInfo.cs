/*
 * Identifies a layer 2 port by up to three identifiers: port ID, interface index and interface
 * name. Make builds an instance from whatever is known, then fills in the missing identifiers by
 * repeated lookups in the optional port-to-ifIndex and ifIndex-to-ifName maps. The
 * single-identifier factories pass no maps, so they do no lookups. When all three identifiers are
 * missing, the shared Unknown instance is returned. Two instances count as equal when any one
 * identifier matches.
 */
using System;
using System.Linq;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Features;

namespace ValteMex.Orion.Topology.Framework.Links
{
    public sealed class Layer2PortInfo : IEquatable<Layer2PortInfo>
    {
        /// <summary>
        /// Shared instance with all three identifiers null; Make returns it whenever nothing is
        /// known.
        /// </summary>
        public static readonly Layer2PortInfo Unknown = new Layer2PortInfo(null, null, null);

        public static Layer2PortInfo MakeFromIfIndex(IfIndex ifIndex)
        {
            return Make(null, ifIndex, null, Maybe.None<PortInterfaceMap>(), Maybe.None<InterfaceIndexMap>());
        }

        public static Layer2PortInfo MakeFromIfName(IfName ifName)
        {
            return Make(null, null, ifName, Maybe.None<PortInterfaceMap>(), Maybe.None<InterfaceIndexMap>());
        }

        public static Layer2PortInfo MakeFromPortId(PortID portId)
        {
            return Make(portId, null, null, Maybe.None<PortInterfaceMap>(), Maybe.None<InterfaceIndexMap>());
        }

        /// <summary>
        /// Takes the identifiers of orig and resolves the missing ones with the given maps. orig
        /// must not be null, because its properties are read directly.
        /// </summary>
        public static Layer2PortInfo Make(Layer2PortInfo orig, Maybe<PortInterfaceMap> portToIndex, Maybe<InterfaceIndexMap> ifIndexToIfName)
        {
            return Make(orig.PortId, orig.IfIndex, orig.IfName, portToIndex, ifIndexToIfName);
        }

        public static Layer2PortInfo Make(PortID portId, IfIndex ifIndex, IfName ifName, Maybe<PortInterfaceMap> portToIndex, Maybe<InterfaceIndexMap> ifIndexToIfName)
        {
            if (portId == null
                && ifIndex == null
                && ifName == null)
            {
                return Unknown;
            }

            var result = new Layer2PortInfo(portId, ifIndex, ifName);
            // A null Maybe argument is treated like an empty one, so FillFromFeatures can check
            // HasValue without a null test.
            portToIndex = portToIndex ?? Maybe.None<PortInterfaceMap>();
            ifIndexToIfName = ifIndexToIfName ?? Maybe.None<InterfaceIndexMap>();

            var anythingFilled = false;

            // Each pass fills at most one identifier that was null and never clears one, so the
            // loop ends after at most four passes. Example: with only IfName set, pass one finds
            // IfIndex from the name map, pass two finds PortId from the port map, and pass three
            // finds nothing and stops the loop.
            do
            {
                anythingFilled = FillFromFeatures(result, portToIndex, ifIndexToIfName);
            }
            while (anythingFilled);

            return result;
        }

        /// <summary>
        /// Tries the lookups in a fixed order and returns true right after the first one that fills
        /// a field. The caller loops, so a value found in one pass can feed a later lookup. When a
        /// map offers several candidates, the first is taken.
        /// </summary>
        private static bool FillFromFeatures(Layer2PortInfo port, Maybe<PortInterfaceMap> portToIndex, Maybe<InterfaceIndexMap> ifIndexToIfName)
        {
            // Reverse lookup: the port map goes from port to ifIndex, so the port is found among
            // the sources that lead to this ifIndex.
            if (port.PortId == null && port.IfIndex != null && portToIndex.HasValue)
            {
                var indexToPort = portToIndex.Value.GetMapPortToIfIndex().GetValuesForDestination(port.IfIndex);
                if (indexToPort.AnyItems())
                {
                    port.PortId = indexToPort.First();
                    return true;
                }
            }

            if (port.IfIndex == null)
            {
                // Deriving the index from the name is tried before the port map, so a name match
                // wins when both could supply the interface index.
                if (port.IfName != null && ifIndexToIfName.HasValue)
                {
                    var indexToName = ifIndexToIfName.Value.GetMapIfIndexToIfName().GetValuesForDestination(port.IfName);
                    if (indexToName.AnyItems())
                    {
                        port.IfIndex = indexToName.First();
                        return true;
                    }
                }

                if (port.PortId != null && portToIndex.HasValue)
                {
                    var indexesOfPort = portToIndex.Value.GetMapPortToIfIndex().GetValuesForSource(port.PortId);
                    if (indexesOfPort.AnyItems())
                    {
                        port.IfIndex = indexesOfPort.First();
                        return true;
                    }
                }
            }

            if (port.IfName == null && port.IfIndex != null && ifIndexToIfName.HasValue)
            {
                var indexToName = ifIndexToIfName.Value.GetMapIfIndexToIfName().GetValuesForSource(port.IfIndex);
                if (indexToName.AnyItems())
                {
                    port.IfName = indexToName.First();
                    return true;
                }
            }

            return false;
        }

        public PortID PortId { get; private set; }

        public IfIndex IfIndex { get; private set; }

        public IfName IfName { get; private set; }

        public Layer2PortInfo(PortID portId, IfIndex ifIndex, IfName ifName)
        {
            PortId = portId;
            IfIndex = ifIndex;
            IfName = ifName;
        }

        private Layer2PortInfo(Layer2PortInfo orig)
        {
            PortId = orig.PortId;
            IfIndex = orig.IfIndex;
            IfName = orig.IfName;
        }

        /// <summary>
        /// A null argument is not similar. Otherwise one matching identifier is enough, so ports
        /// known by different identifiers still match when any one of them agrees.
        /// </summary>
        public bool IsSimilar(Layer2PortInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (PortId.IsEqual(other.PortId))
            {
                return true;
            }

            if (IfIndex.IsEqual(other.IfIndex))
            {
                return true;
            }

            if (IfName.IsEqual(other.IfName))
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Equality needs only one matching identifier, so two ports that compare equal may
            // share no field value. For that reason, any port with at least one identifier gets
            // the same constant hash.
            return (PortId == null && IfIndex == null && IfName == null) ? base.GetHashCode() : 1;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Layer2PortInfo);
        }

        public bool Equals(Layer2PortInfo other)
        {
            return IsSimilar(other);
        }

        public override string ToString()
        {
            return string.Format("PortID: {0} IfIndex: {1} IfName: {2}", PortId, IfIndex, IfName);
        }

        public bool IsUnknown()
        {
            return IfName == null && IfIndex == null && PortId == null;
        }
    }
}
