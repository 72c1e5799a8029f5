/*
 * A metric derived from the date alone, either day of week or day of month.
 */
namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class ComputedMetric
    {
        public virtual int Id { get; set; }
        public virtual ComputedMetricValueType ValueType { get; set; }
    }
}
