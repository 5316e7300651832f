/*
 * Keeps per-name call counters in a concurrent dictionary for debug profiling, and reports GC
 * memory figures as text lines.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Logging
{
    public static class PerformanceStats
    {
        private static ConcurrentDictionary<string, int> counters = new ConcurrentDictionary<string, int>(StringComparer.Ordinal);

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to Log are removed from callers compiled without
        /// DEBUG, so the counters stay empty there.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Log(string uniqueName)
        {
            counters.AddOrUpdate(uniqueName, 1, (dummy, current) => current + 1);
        }

        public static IDictionary<string, int> GetCounters()
        {
            // ToArray takes a snapshot, so the returned dictionary is a copy that later Log calls
            // do not change.
            return counters.ToArray().ToDictionary(it => it.Key, it => it.Value);
        }

        public static void ClearCounters()
        {
            counters = new ConcurrentDictionary<string, int>();
        }

        public static IEnumerable<string> GetMemoryInfo()
        {
            // GetTotalMemory(false) reads the heap size without forcing a collection first. The
            // counts are collections of generations 0, 1 and 2 since the process started.
            var info = new List<string>
                {
                    string.Format("GC.GetTotalMemory(false) => {0} bytes", GC.GetTotalMemory(false)),
                    string.Format("GC.CollectionCount(0) => {0} times", GC.CollectionCount(0)),
                    string.Format("GC.CollectionCount(1) => {0} times", GC.CollectionCount(1)),
                    string.Format("GC.CollectionCount(2) => {0} times", GC.CollectionCount(2)),

                };

            return info;
        }
    }
}
