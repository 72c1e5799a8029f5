/*
 * Metric sample whose reading is a single double value.
 */
namespace IXREMEX.ReportService.DataEntities.Entities
{
    public class NumericMetricDataSample : MetricDataSample
    {
        public virtual double NumericValue { get; set; }
    }
}
