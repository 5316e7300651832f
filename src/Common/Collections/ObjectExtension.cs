/*
 * Set helpers: wrap a copy of a sequence as a read-only set, negate Contains, and test whether any
 * item of a sequence is in a set.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Common.Collections
{
    public static class ObjectExtension
    {
        public static IReadOnlySet<T> ToReadOnlySet<T>(this IEnumerable<T> items)
        {
            return new ReadOnlySetWrapper<T>(new HashSet<T>(items));
        }

        public static bool DoesNotContain<T>(this IReadOnlySet<T> set, T item)
        {
            return !set.Contains(item);
        }

        /// <summary>
        /// Stops at the first item found in other. An empty items sequence gives false.
        /// </summary>
        public static bool IsIntersection<T>(this IEnumerable<T> items, IReadOnlySet<T> other)
        {
            return items.Any(other.Contains);
        }
    }
}
