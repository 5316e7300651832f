/*
 * Stores, per port, the set of MAC addresses seen on it as a node feature, backed by a
 * multi-valued dictionary from PortID to MacAddress. Entries arrive through Add or AddRange and
 * are read back per port or as a total count. Merge folds a duplicate node's table into the
 * existing node's table.
 */
using System;
using System.Collections.Generic;

using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;


namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class CamTable : IFeatureFormatter, IFeatureMerge
    {
        private readonly MultiDictionary<PortID, MacAddress> portToMac;

        public CamTable()
        {
            portToMac = new MultiDictionary<PortID, MacAddress>();
        }

        public int FeatureID
        {
            get { return NodeFeatures.CamTable;}
        }

        /// <summary>
        /// Works on the tables fetched from the two nodes, not on this instance, and reads .Value
        /// from both lookups, so both nodes need a CamTable feature. For example, existing port 1 →
        /// {A} and duplicate port 1 → {A, B} leaves port 1 → {A, B} on the existing node and
        /// returns true.
        /// </summary>
        public bool Merge(INode existingNode, INode duplicate)
        {
            var existingNodeFeature = existingNode.GetFeature<CamTable>(NodeFeatures.CamTable).Value;
            var duplicateFeature = duplicate.GetFeature<CamTable>(NodeFeatures.CamTable).Value;

            return existingNodeFeature.AddRange(duplicateFeature.portToMac.EnumeratePairs(), it => it.Key, it => it.Value);
        }

        public IReadOnlySet<PortID> GetPorts()
        {
            return portToMac.GetKeys();
        }

        public IReadOnlySet<MacAddress> GetAddressesOnPort(PortID port)
        {
            return portToMac.GetValuesForKey(port);
        }

        public int GetRecordsCount()
        {
            return portToMac.GetValuesCount();
        }

        public void Add(PortID port, MacAddress mac)
        {
            // Both arguments are checked before the dictionary is touched, so a null port or MAC
            // is never stored through this method.
            ParameterCheck.IsNotNull(port, "port");
            ParameterCheck.IsNotNull(mac, "mac");

            portToMac.Add(port, mac);
        }

        // tries to add range of pairs into this instance; returns true if at least one new pair has been added
        public bool AddRange<T>(IEnumerable<T> items, Func<T, PortID> getPortFunc, Func<T, MacAddress> getMacFunc)
        {
            return portToMac.AddRangeAndCheckNew(items, getPortFunc, getMacFunc);
        }


        public override string ToString()
        {
            return "Records: " + GetRecordsCount();
        }

        public object FormatForPropertyGrid()
        {
            return portToMac.FormatForPropertyGrid();
        }

        public IEnumerable<string> FormatForLog()
        {
            return portToMac.FormatForLog();
        }
    }

}
