/*
 * Holds hardware details for one report service: CPU name, core count and total memory. The count
 * and memory are nullable and stay null when not supplied.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class HardwareConfigurationContract
    {
        [DataMember]
        public int ReportServiceId { get; set; }

        [DataMember]
        public string CpuName { get; set; }

        [DataMember]
        public int? CpuCores { get; set; }

        [DataMember]
        public long? TotalMemory { get; set; }
    }
}
