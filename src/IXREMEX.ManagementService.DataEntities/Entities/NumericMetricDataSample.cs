/*
 * A sample whose value is a double; backup contracts carry this value as Value.
 */
namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class NumericMetricDataSample : MetricDataSample
    {
        public virtual double NumericValue { get; set; }
    }
}
