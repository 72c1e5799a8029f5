/*
 * Records the result class of an evaluated sample for one instance at a date, plus a Shown flag;
 * ResultClass is kept as a string.
 */
using System;

namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class EvaluatedSampleNotification
    {
        public virtual int Id { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual string ResultClass { get; set; }
        public virtual ServiceInstance ServiceInstance { get; set; }
        public virtual bool Shown { get; set; }
    }
}
