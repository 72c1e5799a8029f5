/*
 * Lists how a service instance is hosted, with fixed values. Unknown is zero, so it is the default
 * when unset.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public enum ServiceInstanceTypeContract
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        IISHosted = 1,

        [EnumMember]
        WindowsService = 2
    }
}
