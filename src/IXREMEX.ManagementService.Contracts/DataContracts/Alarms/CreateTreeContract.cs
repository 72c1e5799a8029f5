/*
 * Carries a single service instance id as a serialized request and holds nothing else.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
    [DataContract]
    public class CreateTreeContract
    {
        [DataMember]
        public int ServiceInstanceId { get; set; }
    }
}
