/*
 * Carries only a report service id as a serialized message.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class ReportServiceContract
    {
        [DataMember]
        public int ReportServiceId { get; set; }
    }
}
