/*
 * Combines what is measured, the MetricValueType, with how its values are stored, numeric or log.
 */
namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class MetricType
    {
        public virtual int Id { get; set; }
        public virtual MetricValueType ValueType { get; set; }
        public virtual MetricDataType Type { get; set; }
    }
}
