/*
 * Turns items into their ToString strings, built eagerly as a list for logging or as an array for
 * a property grid.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Common
{
    public static class FormatterExtension
    {
        public static object FormatForPropertyGrid<T>(IEnumerable<T> items)
        {
            return FormatForLog(items).ToArray();
        }

        public static IEnumerable<string> FormatForLog<T>(IEnumerable<T> items)
        {
            return items.Select(it => it.ToString()).ToList();
        }
    }
}
