/*
 * Entity for one metric sample: a date, an optional service instance id, the metric's identifier
 * string and its value type.
 */
using System;

namespace IXREMEX.ReportService.DataEntities.Entities
{
    public class MetricDataSample
    {
        public virtual int Id { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual int? ServiceInstanceId { get; set; }
        public virtual string UniqueIdentifier { get; set; }
        public virtual MetricValueType MetricValueType { get; set; }
    }
}
