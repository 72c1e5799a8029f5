/*
 * Base registration payload carrying the service id; KnownType lets the Windows-service subtype be
 * sent in its place.
 */
namespace IXREMEX.ReportService.Contracts.DataContracts
{
    using System.Runtime.Serialization;

    [KnownType(typeof(RegisterWindowsServiceInstanceContract))]
    [DataContract]
    public class RegisterServiceInstanceContract
    {
        [DataMember]
        public int ServiceId { get; set; }
    }
}
