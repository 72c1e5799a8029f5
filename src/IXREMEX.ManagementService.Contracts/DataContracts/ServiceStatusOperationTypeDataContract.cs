/*
 * Lists operations on a service's run state, with fixed values. Stop is zero, so an unset
 * operation means stop.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public enum ServiceStatusOperationTypeDataContract
    {
        [EnumMember]
        Stop = 0,

        [EnumMember]
        Start = 1,

        [EnumMember]
        Restart = 2

    }
}
