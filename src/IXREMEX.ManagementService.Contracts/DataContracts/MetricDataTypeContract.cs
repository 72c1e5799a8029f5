/*
 * Lists metric types with explicit values. The first eight take zero to seven, then ResponseTime
 * is 80, Log is 90 and Custom is 100. MetricDataFilterItemContract hashes these values, and Custom
 * is the type that makes its ToString add the identifier.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public enum MetricDataTypeContract
    {
        [EnumMember]
        Cpu = 0,

        [EnumMember]
        UsedMemoryPercentage=1,

        [EnumMember]
        UsedMemory=2,

        [EnumMember]
        AvailableMemory=3,

        [EnumMember]
        TotalMemory = 4,

        [EnumMember]
        ThreadCount=5,

        [EnumMember]
        ProcessCount=6,

        [EnumMember]
        DiskReadWrite=7,

        [EnumMember]
        ResponseTime=80,

        [EnumMember]
        Log=90,

        [EnumMember]
        Custom=100
    }
}
