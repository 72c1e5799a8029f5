using System;
using System.IO;
using System.Linq;
using IXREMEX.ManagementService.Contracts.DataContracts;

namespace IXREMEX.ReportService.BasicMetrics
{
    /// <summary>
    /// Bytes read and written per second by the disks (/sys/block) since the previous sample, from /proc/diskstats.
    /// </summary>
    public class DiskReadWriteMetric : NumericMetric
    {
        /// <summary>
        /// Baseline taken at construction, so the first sample is the rate since then.
        /// </summary>
        private long _lastBytes = ReadBytes();
        private DateTime _lastDate = DateTime.UtcNow;

        public DiskReadWriteMetric() : base(MetricDataTypeContract.DiskReadWrite) { }

        protected override double Measure(DateTime date)
        {
            long bytes = ReadBytes();
            // A floor of 1 second avoids dividing by zero or by a tiny gap when samples are too
            // close together or out of order.
            double seconds = Math.Max((date - _lastDate).TotalSeconds, 1);
            // E.g. 1048576 more bytes over 2 s gives 524288 bytes per second.
            double bytesPerSecond = (bytes - _lastBytes) / seconds;
            _lastBytes = bytes;
            _lastDate = date;
            return bytesPerSecond;
        }

        /// <summary>
        /// Only names found in /sys/block, i.e. whole disks and not partitions, are summed, so no
        /// byte is counted twice.
        /// </summary>
        private static long ReadBytes()
        {
            // fields: major minor name reads merged sectorsRead msReading writes merged sectorsWritten ...; a sector is 512 bytes
            return File.ReadLines("/proc/diskstats")
                .Select(x => x.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(x => Directory.Exists("/sys/block/" + x[2]))
                .Sum(x => (long.Parse(x[5]) + long.Parse(x[9])) * 512);
        }
    }
}
