/*
 * Windows-service registration payload, serialized with a service name alongside the inherited
 * service id.
 */
namespace IXREMEX.ReportService.Contracts.DataContracts
{
    using System.Runtime.Serialization;

    [DataContract]
    public class RegisterWindowsServiceInstanceContract : RegisterServiceInstanceContract
    {
        [DataMember]
        public string ServiceName { get; set; }
    }
}
