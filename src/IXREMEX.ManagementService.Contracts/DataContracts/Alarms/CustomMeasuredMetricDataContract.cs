/*
 * Adds a name and unique identifier to a measured metric. The KnownType entry on
 * MeasuredMetricDataContract lets this subclass be sent wherever the base type is declared.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
    [DataContract]
    public class CustomMeasuredMetricDataContract : MeasuredMetricDataContract
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string UniqueIdentifier { get; set; }
    }
}
