using System;
using System.Diagnostics;
using IXREMEX.ManagementService.Contracts.DataContracts;

namespace IXREMEX.ReportService.BasicMetrics
{
    /// <summary>
    /// Processor time of all processors in percent since the previous sample.
    /// </summary>
    public class CpuMetric : NumericMetric
    {
        private readonly PerformanceCounter _counter = new PerformanceCounter("Processor", "% Processor Time", "_Total");

        public CpuMetric() : base(MetricDataTypeContract.Cpu)
        {
            // A rate counter's first NextValue is 0; priming here makes the first Measure cover
            // the time since construction.
            _counter.NextValue();
        }

        protected override double Measure(DateTime date)
        {
            return _counter.NextValue();
        }
    }
}
