/*
 * One instance of a service, reported by one report service. It carries a run status, the time of
 * its last status change (null if none is recorded), a result-class state, and a configuration of
 * its own separate from the service's.
 */
using System;

namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class ServiceInstance
    {
        public virtual int Id { get; set; }
        public virtual Service Service { get; set; }
        public virtual ReportService ReportService { get; set; }
        public virtual ServiceStatusType Status { get; set; }
        public virtual DateTime? StatusChangedDate { get; set; }
        public virtual MetricDataSampleResultClass ServiceState { get; set; }
        public virtual Configuration Configuration { get; set; }
    }
}
