using System;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    /// <summary>
    /// Status defaults to NotAvailable, and StatusChangedDate may be absent.
    /// </summary>
    [DataContract]
    public class ServiceContract
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public ServiceStatusTypeDataContract Status { get; set; }
        [DataMember]
        public DateTime? StatusChangedDate { get; set; }
    }
}
