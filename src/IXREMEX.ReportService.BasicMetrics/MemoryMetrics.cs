using System;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ReportService.BasicMetrics.Core;

namespace IXREMEX.ReportService.BasicMetrics
{
    /// <summary>
    /// Memory in use in percent of the total memory.
    /// </summary>
    public class UsedMemoryPercentageMetric : NumericMetric
    {
        public UsedMemoryPercentageMetric() : base(MetricDataTypeContract.UsedMemoryPercentage) { }

        /// <summary>
        /// Two separate reads of /proc/meminfo; total is a double so the percentage is not
        /// integer-divided, e.g. (16000 - 4000) * 100 / 16000 = 75.
        /// </summary>
        protected override double Measure(DateTime date)
        {
            double total = PerformanceInfo.GetTotalMemoryInMiB();
            return (total - PerformanceInfo.GetAvailableMemoryInMiB()) * 100 / total;
        }
    }

    /// <summary>
    /// Memory in use in MiB.
    /// </summary>
    public class UsedMemoryMetric : NumericMetric
    {
        public UsedMemoryMetric() : base(MetricDataTypeContract.UsedMemory) { }

        /// <summary>
        /// Both values are truncated to whole MiB before subtracting.
        /// </summary>
        protected override double Measure(DateTime date)
        {
            return PerformanceInfo.GetTotalMemoryInMiB() - PerformanceInfo.GetAvailableMemoryInMiB();
        }
    }

    /// <summary>
    /// Memory available to new processes in MiB.
    /// </summary>
    public class AvailableMemoryMetric : NumericMetric
    {
        public AvailableMemoryMetric() : base(MetricDataTypeContract.AvailableMemory) { }

        protected override double Measure(DateTime date)
        {
            return PerformanceInfo.GetAvailableMemoryInMiB();
        }
    }

    /// <summary>
    /// Total memory in MiB.
    /// </summary>
    public class TotalMemoryMetric : NumericMetric
    {
        public TotalMemoryMetric() : base(MetricDataTypeContract.TotalMemory) { }

        protected override double Measure(DateTime date)
        {
            return PerformanceInfo.GetTotalMemoryInMiB();
        }
    }
}
