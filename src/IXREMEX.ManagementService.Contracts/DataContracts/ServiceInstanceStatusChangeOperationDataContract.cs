/*
 * Requests a stop, start or restart for a ServiceId. It has the same shape as
 * ServiceStatusChangeOperationDataContract, and an unset Operation is Stop.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class ServiceInstanceStatusChangeOperationDataContract
    {
        [DataMember]
        public int ServiceId { get; set; }

        [DataMember]
        public ServiceStatusOperationTypeDataContract Operation { get; set; }
    }
}
