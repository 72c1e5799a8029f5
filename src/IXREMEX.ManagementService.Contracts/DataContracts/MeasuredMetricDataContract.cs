/*
 * Identifies a measured metric by id and type, optionally tied to a service instance. The
 * KnownType entry lets the custom subclass, which adds a name and identifier, be sent in its
 * place.
 */
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    [KnownType(typeof(CustomMeasuredMetricDataContract))]
    public class MeasuredMetricDataContract
    {
        [DataMember]
        public int MeasuredMetricId { get; set; }

        [DataMember]
        public MetricDataTypeContract TypeContract { get; set; }

        [DataMember]
        public int? ServiceInstanceId { get; set; }
    }
}
