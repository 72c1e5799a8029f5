/*
 * A metric type for user-defined metrics, adding a name and a unique identifier string.
 */
namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class CustomMetricType : MetricType
    {
        public virtual string Name { get; set; }
        public virtual string UniqueIdentifier { get; set; }
    }
}
