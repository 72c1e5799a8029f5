/*
 * Groups the intervals marked for one service instance, with its own span, its creation date and a
 * Processed flag; Intervals and Interval.IntervalBatch are the two ends of one link.
 */
using System;
using System.Collections.Generic;

namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class IntervalBatch
    {
        public virtual int Id { get; set; }
        public virtual DateTime StartDate { get; set; }
        public virtual DateTime EndDate { get; set; }
        public virtual DateTime CreateDate { get; set; }
        public virtual ServiceInstance ServiceInstance { get; set; }
        public virtual IList<Interval> Intervals { get; set; }
        public virtual bool Processed { get; set; }
    }
}
