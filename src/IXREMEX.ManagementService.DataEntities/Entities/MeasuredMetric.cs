/*
 * Pairs one service instance with one metric type; samples point to this pair rather than to each
 * separately.
 */
namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class MeasuredMetric
    {
        public virtual int Id { get; set; }
        public virtual ServiceInstance ServiceInstance { get; set; }
        public virtual MetricType MetricType { get; set; }
    }
}
