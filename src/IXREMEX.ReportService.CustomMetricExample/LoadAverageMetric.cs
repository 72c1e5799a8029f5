#region Using Directives

using System;
using System.Globalization;
using System.IO;
using IXREMEX.ReportService.CustomMetricBase;

#endregion

namespace IXREMEX.ReportService.CustomMetricExample
{
    /// <summary>
    /// Example of a custom metric: the load average of this machine over the last minute, read from /proc/loadavg.
    /// </summary>
    public class LoadAverageMetric : CustomMetric
    {
        public override string Name
        {
            get { return "Load average (1 min)"; }
        }

        public override string UniqueIndentifier
        {
            get { return "IXREMEX.CustomMetricExample.LoadAverage"; }
        }

        /// <summary>
        /// The first space-separated field of /proc/loadavg is the one-minute average. For example,
        /// "0.52 0.41 0.30 1/123 4567" yields 0.52. The invariant culture keeps '.' as the decimal
        /// separator on any locale. Both dates are ignored.
        /// </summary>
        public override double? GetSample(DateTime actualDate, DateTime lastRunDate)
        {
            return double.Parse(File.ReadAllText("/proc/loadavg").Split(' ')[0], CultureInfo.InvariantCulture);
        }
    }
}
