/*
 * Base command entity, holding the target service instance and a date; subclasses add the
 * operation data.
 */
using System;

namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class Command
    {
        public virtual int Id { get; set; }
        public virtual ServiceInstance ServiceInstance { get; set; }
        public virtual DateTime Date { get; set; }
    }
}
