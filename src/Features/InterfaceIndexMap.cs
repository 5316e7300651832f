/*
 * Stores a node's two-way mapping between interface indexes (IfIndex) and interface names (IfName)
 * as a node feature that can be merged. Entries go in one at a time through Add or in bulk through
 * AddRange. Readers get the live map back through a read-only interface. When two nodes turn out
 * to be duplicates, Merge folds the duplicate node's map into the existing node's map, or installs
 * a new map built from it when the existing node has none. It then reports whether the existing
 * node changed.
 */
using System;
using System.Collections.Generic;
using ValteMex.Orion.Topology.Framework.Common;
using ValteMex.Orion.Topology.Framework.Common.Collections;
using ValteMex.Orion.Topology.Framework.Engine;

namespace ValteMex.Orion.Topology.Framework.Features
{
    public class InterfaceIndexMap : IFeatureMerge
    {
        public int FeatureID
        {
            get { return NodeFeatures.InterfaceIndexMap; }
        }

        /// <summary>
        /// Readonly fixes only the reference: Merge, running on any instance, adds pairs into this
        /// field of the existing node's instance directly.
        /// </summary>
        private readonly BidirectionalMap<IfIndex, IfName> ifIndexToName;

        public InterfaceIndexMap()
        {
            ifIndexToName = new BidirectionalMap<IfIndex, IfName>();
        }

        public InterfaceIndexMap(IReadOnlyBidirectionalMap<IfIndex, IfName> ifIndexToName)
        {
            // A fresh BidirectionalMap is created here, so this feature never holds the caller's
            // map object; Merge relies on this when it installs a map built from the duplicate's.
            this.ifIndexToName = new BidirectionalMap<IfIndex, IfName>(ifIndexToName, 
                Lambdas.Identity<IfIndex>, Lambdas.Identity<IfName>);
        }

        public void Add(IfIndex ifIndex, IfName ifName)
        {
            ParameterCheck.IsNotNull(ifIndex, "ifIndex");
            ParameterCheck.IsNotNull(ifName, "ifName");
            ifIndexToName.AddSourceToDestination(ifIndex, ifName);
        }
        /// <summary>
        /// Reports a change by comparing the entry count before and after the loop, so an empty
        /// sequence, or items that leave the count unchanged, give false.
        /// </summary>
        public bool AddRange<T>(IEnumerable<T> items, Func<T, IfIndex> getIfIndex, Func<T, IfName> getIfName)
        {
            int initialCount = ifIndexToName.GetCount();
            foreach (T item in items)
            {
                ifIndexToName.AddSrcToDestWithNullCheck(getIfIndex(item), getIfName(item));
            }

            return initialCount != ifIndexToName.GetCount();
        }

        public IReadOnlyBidirectionalMap<IfIndex, IfName> GetMapIfIndexToIfName()
        {
            // Returns the internal map itself behind its read-only interface, so callers see later
            // Adds and merges.
            return ifIndexToName;
        }

        //debugovaci metoda
        public override string ToString()
        {
            return ifIndexToName.ToString();
        }

        #region Merging
        /// <summary>
        /// This instance supplies only its FeatureID; both maps are fetched from the nodes, and
        /// only the existing node's feature is changed.
        /// </summary>
        public bool Merge(INode existingNode, INode duplicate)
        {
            var existingMap = existingNode.GetFeature<InterfaceIndexMap>(this.FeatureID);
            var duplicateMap = duplicate.GetFeature<InterfaceIndexMap>(this.FeatureID);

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
                var merged = new InterfaceIndexMap(duplicateMap.Value.GetMapIfIndexToIfName());
                existingNode.SetFeature(merged);
                return true; // topology changed because existingMap was empty
            }

            // Both maps exist: copy each duplicate pair into the existing map in place; the count
            // difference tells whether anything new arrived.
            int initialCount = existingMap.Value.ifIndexToName.GetCount();

            foreach (var pair in duplicateMap.Value.GetMapIfIndexToIfName().EnumeratePairs())
            {
                existingMap.Value.ifIndexToName.AddSourceToDestination(pair.Key, pair.Value);
            }

            int newCount = existingMap.Value.ifIndexToName.GetCount();
            return initialCount != newCount;
        }
        #endregion

        #region Formatting

        /// <summary>
        /// Explicit implementation, so this is reachable only through an IFeatureFormatter
        /// reference.
        /// </summary>
        object IFeatureFormatter.FormatForPropertyGrid()
        {
            return ifIndexToName.FormatForPropertyGrid();
        }

        public IEnumerable<string> FormatForLog()
        {
            return ifIndexToName.FormatForLog();
        }

        #endregion
    }
}
