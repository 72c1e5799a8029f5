/*
 * Requests a stop, start or restart of a service by id. An unset Operation is Stop, which is zero.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class ServiceStatusChangeOperationDataContract
    {
        [DataMember]
        public int ServiceId { get; set; }
        [DataMember]
        public ServiceStatusOperationTypeDataContract Operation { get; set; }
    }
}
