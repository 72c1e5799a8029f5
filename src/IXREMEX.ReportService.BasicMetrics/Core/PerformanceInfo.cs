using System;
using System.IO;
using System.Linq;

namespace IXREMEX.ReportService.BasicMetrics.Core
{
    public static class PerformanceInfo
    {
        /// <summary>
        /// /proc/meminfo gives KiB; the integer division truncates, e.g. 16384000 / 1024 = 16000
        /// MiB.
        /// </summary>
        public static long GetTotalMemoryInMiB()
        {
            return ReadMemInfo("MemTotal") / 1024;
        }

        public static long GetAvailableMemoryInMiB()
        {
            return ReadMemInfo("MemAvailable") / 1024;
        }

        /// <summary>
        /// Reads a value in KiB from /proc/meminfo (the "Memory" performance counters read 0 under Mono).
        /// </summary>
        private static long ReadMemInfo(string key)
        {
            // First throws if the key is absent; the colon keeps a key from matching a longer one
            // that shares its prefix.
            var line = File.ReadLines("/proc/meminfo").First(x => x.StartsWith(key + ":"));
            // "MemTotal:   16384000 kB" splits into MemTotal, 16384000, kB; index 1 is the number.
            return Convert.ToInt64(line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries)[1]);
        }
    }
}
