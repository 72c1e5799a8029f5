/*
 * Lists the computed metric kinds that TreeConfigurationContract.ComputedMetrics holds, with
 * explicit values zero and one.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
    [DataContract]
    public enum ComputedMetricDataTypeContract
    {
        [EnumMember]
        DayOfWeek=0,

        [EnumMember]
        DayOfMonth=1
    }
}
