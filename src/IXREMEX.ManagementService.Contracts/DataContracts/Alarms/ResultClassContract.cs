/*
 * Defines four result severities with fixed values zero to three. DescriptionAttribute tags each
 * one with a warning level, and Error and Fatal share the level Danger. Ok is the default.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
    [DataContract]
    public enum ResultClassContract
    {
        [EnumMember]
        [Description("Success")]
        Ok = 0,

        [EnumMember]
        [Description("Warning")]
        Warning = 1,

        [EnumMember]
        [Description("Danger")]
        Error = 2,

        [EnumMember]
        [Description("Danger")]
        Fatal = 3,
    }
}
