/*
 * Reports the run status of one instance by InstanceId. Status defaults to NotAvailable, which is
 * zero.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class ServiceInstanceStatusContract
    {
        [DataMember]
        public int InstanceId { get; set; }
        [DataMember]
        public ServiceStatusTypeDataContract Status { get; set; }
    }
}
