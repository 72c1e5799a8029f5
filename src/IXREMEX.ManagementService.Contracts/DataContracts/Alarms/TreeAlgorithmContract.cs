/*
 * Names the learning algorithm a tree configuration uses. C45Learning is declared first, so it is
 * zero and is the default.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{   [DataContract]
    public enum TreeAlgorithmContract
    {
        [EnumMember]
        C45Learning,

        [EnumMember]
        ID3Learning
    }
}
