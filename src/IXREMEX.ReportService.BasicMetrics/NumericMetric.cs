using System;
using System.Collections.Generic;
using IXREMEX.ManagementService.Contracts.DataContracts;

namespace IXREMEX.ReportService.BasicMetrics
{
    /// <summary>
    /// A basic metric giving one numeric sample of its type each time it is asked.
    /// </summary>
    public abstract class NumericMetric : IMetric
    {
        private readonly MetricDataTypeContract _type;

        protected NumericMetric(MetricDataTypeContract type)
        {
            _type = type;
        }

        /// <summary>
        /// Measure runs once per call, when the list is built, and its exceptions propagate; the
        /// list always holds exactly one sample.
        /// </summary>
        public IEnumerable<MetricDataContract> GetSample(DateTime date)
        {
            return new List<MetricDataContract>
            {
                new NumericMetricDataContract() { Date = date, TypeContract = _type, Value = Measure(date) }
            };
        }

        protected abstract double Measure(DateTime date);
    }
}
