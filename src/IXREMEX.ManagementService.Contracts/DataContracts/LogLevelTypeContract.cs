/*
 * Lists log severities from Debug, which is zero and the default, up to Error, which is three.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public enum LogLevelTypeContract
    {
        [EnumMember]
        Debug,
        [EnumMember]
        Info,
        [EnumMember]
        Warning,
        [EnumMember]
        Error
    }
}
