/*
 * Hardware facts of a report service, keyed by ReportServiceId; cores and total memory are
 * nullable, so unknown values stay null.
 */
using System;

namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class HardwareConfiguration
    {
        public virtual int ReportServiceId { get; set; }
        public virtual string CpuName { get; set; }
        public virtual int? CpuCores { get; set; }
        public virtual long? TotalMemory { get; set; }
        public virtual DateTime UpdatedDate { get; set; }
    }
}
