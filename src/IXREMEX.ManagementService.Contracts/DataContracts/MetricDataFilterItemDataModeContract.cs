/*
 * Sets a filter item's data mode to All or Average. All is zero, so it is the default.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public enum MetricDataFilterItemDataModeContract
    {
        [EnumMember]
        All,
        [EnumMember]
        Average
    }
}
