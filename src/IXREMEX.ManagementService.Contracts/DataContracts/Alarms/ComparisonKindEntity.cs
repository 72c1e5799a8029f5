/*
 * Lists the comparisons a decision node can carry in its Comparison field. None is declared first
 * with no explicit value, so it is zero and is the default when the field is unset.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{   [DataContract]
    public enum ComparisonKindEntity
    {
        [EnumMember]
        None,

        [EnumMember]
        Equal,

        [EnumMember]
        NotEqual,

        [EnumMember]
        GreaterThanOrEqual,

        [EnumMember]
        GreaterThan,

        [EnumMember]
        LessThan,

        [EnumMember]
        LessThanOrEqual
    }
}
