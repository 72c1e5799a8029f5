/*
 * Data-contract copy of LogLevelType with the same four members in the same order, so a backup
 * keeps log levels by name.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Core.DataManagers.Model
{
    [DataContract]
    public enum LogLevelTypeBackupContract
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
