/*
 * Sets a filter item's source mode to Service or ServiceInstance. Service is zero, so it is the
 * default.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public enum MetricDataFilterItemSourceModeContract
    {
        [EnumMember]
        Service,
        [EnumMember]
        ServiceInstance
    }
}
