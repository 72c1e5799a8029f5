/*
 * A time span within one interval batch, labelled with a MetricDataSampleResultClass.
 */
using System;

namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class Interval
    {
        public virtual int Id { get; set; }
        public virtual IntervalBatch IntervalBatch { get; set; }
        public virtual DateTime StartDate { get; set; }
        public virtual DateTime EndDate { get; set; }
        public virtual MetricDataSampleResultClass ResultClass { get; set; }
    }
}
