/*
 * Keeps a node's two-way mapping between port identifiers (PortID) and interface indexes (IfIndex)
 * as a node feature that can be merged. Add and AddRange fill the map, and GetMapPortToIfIndex
 * exposes the live map read-only. Merge combines the maps of an existing node and its duplicate.
 * Nothing happens when the duplicate has no map, and a new map built from the duplicate's is
 * installed when the existing node has none. Otherwise the duplicate's pairs are added into the
 * existing map in place.
 */
using System;
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public sealed class PortInterfaceMap : IFeatureMerge
    {
        /// <summary>
        /// Readonly fixes only the reference; Merge running on any instance adds pairs into the
        /// existing node's copy of this field.
        /// </summary>
        private readonly BidirectionalMap<PortID, IfIndex> portToIfIndex;

        public PortInterfaceMap()
        {
            portToIfIndex = new BidirectionalMap<PortID, IfIndex>();
        }

        public PortInterfaceMap(IReadOnlyBidirectionalMap<PortID, IfIndex> portToifIndex)
        {
            // A new BidirectionalMap is created here, so the feature Merge installs does not share
            // the duplicate node's map object.
            this.portToIfIndex = new BidirectionalMap<PortID, IfIndex>(portToifIndex, 
                Lambdas.Identity<PortID>, 
                Lambdas.Identity<IfIndex>);
        }

        /// <summary>
        /// Nulls are rejected here by ParameterCheck, whereas AddRange leaves null handling to
        /// AddSrcToDestWithNullCheck.
        /// </summary>
        public void Add(PortID port, IfIndex ifIndex)
        {
            ParameterCheck.IsNotNull(port, "port");
            ParameterCheck.IsNotNull(ifIndex, "ifIndex");
            portToIfIndex.AddSourceToDestination(port, ifIndex);
        }

       /// <summary>
       /// True only when the entry count differs after the loop; an empty items sequence returns
       /// false.
       /// </summary>
       public bool AddRange<T>(IEnumerable<T> items, Func<T, PortID> getPort, Func<T, IfIndex> getIfIndex)
        {
            int initialCount = portToIfIndex.GetCount();
            foreach (T item in items)
            {
                portToIfIndex.AddSrcToDestWithNullCheck(getPort(item), getIfIndex(item));
            }

            return initialCount != portToIfIndex.GetCount();
        }

        public IReadOnlyBidirectionalMap<PortID, IfIndex> GetMapPortToIfIndex()
        {
            return portToIfIndex;
        }

        //debugovaci metoda
        public override string ToString()
        {
            return portToIfIndex.ToString();
        }

        #region Formatting
        object IFeatureFormatter.FormatForPropertyGrid()
        {
            return this.portToIfIndex.FormatForPropertyGrid();
        }

        public IEnumerable<string> FormatForLog()
        {
            return this.portToIfIndex.FormatForLog();
        }
        #endregion

        /// <summary>
        /// Merge looks up both nodes' maps under this ID.
        /// </summary>
        public int FeatureID
        {
            get { return NodeFeatures.PortInterfaceMap; }
        }

        /// <summary>
        /// This instance contributes only its FeatureID; the data comes from the two nodes.
        /// </summary>
        public bool Merge(INode existingNode, INode duplicate)
        {
            var existingMap = existingNode.GetFeature<PortInterfaceMap>(this.FeatureID);
            var duplicateMap = duplicate.GetFeature<PortInterfaceMap>(this.FeatureID);

            if (existingMap.IsNone && duplicateMap.IsNone)
            {
                return false; // no toplogy change
            }

            if (duplicateMap.IsNone)
            {
                return false; // no change, empty set
            }

            if (existingMap.IsNone)
            {
                var merged = new PortInterfaceMap(duplicateMap.Value.GetMapPortToIfIndex());
                existingNode.SetFeature(merged);
                return true; // topology changed because existingMap was empty
            }

            // The count before and after the loop decides the result, so pairs already present in
            // the existing map give false.
            int initialCount = existingMap.Value.portToIfIndex.GetCount();

            foreach (var pair in duplicateMap.Value.GetMapPortToIfIndex().EnumeratePairs())
            {
                existingMap.Value.portToIfIndex.AddSourceToDestination(pair.Key, pair.Value);
            }

            int newCount = existingMap.Value.portToIfIndex.GetCount();
            return initialCount != newCount;
        }
    }
}
