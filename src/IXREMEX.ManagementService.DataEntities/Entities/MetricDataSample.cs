/*
 * Base sample entity: its date, its measured metric and a nullable result class, so a sample can
 * exist without one.
 */
using System;

namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class MetricDataSample
    {
        public virtual int Id { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual MeasuredMetric MeasuredMetric { get; set; }
        public virtual MetricDataSampleResultClass? ResultClass { get; set; }
    }
}
