/*
 * Describes one service instance: the ids of the service, the instance and its report service,
 * plus a name, run status, hosting type and status change date. ServiceState reuses the alarms
 * ResultClassContract and defaults to Ok, and StatusChangedDate is null when unset.
 */
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using System;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class ServiceInstanceContract
    {
        [DataMember]
        public int ServiceId { get; set; }

        [DataMember]
        public int InstanceId { get; set; }

        [DataMember]
        public int ReportServiceId { get; set; }

        [DataMember]
        public ResultClassContract ServiceState { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ServiceStatusTypeDataContract Status { get; set; }

        [DataMember]
        public ServiceInstanceTypeContract Type { get; set; }

        [DataMember]
        public DateTime? StatusChangedDate { get; set; }
    }
}
