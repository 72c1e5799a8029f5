using System;
using System.Diagnostics;
using System.IO;
using IXREMEX.ManagementService.Contracts.DataContracts;

namespace IXREMEX.ReportService.BasicMetrics
{
    /// <summary>
    /// Threads of all processes (the total in the fourth field of /proc/loadavg).
    /// </summary>
    public class ThreadCountMetric : NumericMetric
    {
        public ThreadCountMetric() : base(MetricDataTypeContract.ThreadCount) { }

        protected override double Measure(DateTime date)
        {
            // The fourth field looks like "2/845" (running/total); the part after the slash gives
            // 845.
            var runningAndTotal = File.ReadAllText("/proc/loadavg").Split(' ')[3];
            return Convert.ToDouble(runningAndTotal.Substring(runningAndTotal.IndexOf('/') + 1));
        }
    }

    /// <summary>
    /// Processes running on this machine.
    /// </summary>
    public class ProcessCountMetric : NumericMetric
    {
        public ProcessCountMetric() : base(MetricDataTypeContract.ProcessCount) { }

        protected override double Measure(DateTime date)
        {
            // Counts only the processes visible to this process.
            return Process.GetProcesses().Length;
        }
    }
}
