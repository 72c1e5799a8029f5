/*
 * Entity for a command: its server-side command id, date, and the registered service instance it
 * belongs to.
 */
using System;

namespace IXREMEX.ReportService.DataEntities.Entities
{
    public class Command
    {
        public virtual int Id { get; set; }
        public virtual int ServerCommandId { get; set; }
        public virtual DateTime Date { get; set; }
        public virtual RegisteredServiceInstance RegisteredServiceInstance { get; set; }
    }
}
