/*
 * Holds tree settings: the raw metric types and computed metrics, the source service instance, the
 * algorithm and an OnlyNewIntervals flag. The lists are null until they are assigned, the flag
 * defaults to false and Algorithm defaults to C45Learning.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
    [DataContract]
    public class TreeConfigurationContract
    {
        [DataMember]
        public IList<TreeConfigurationMetricDataTypeContract> MetricTypes { get; set; }

        [DataMember]
        public IList<ComputedMetricDataTypeContract> ComputedMetrics { get; set; }

        [DataMember]
        public ServiceInstanceContract ServiceInstance { get; set; }

        [DataMember]
        public bool OnlyNewIntervals { get; set; }

        [DataMember]
        public TreeAlgorithmContract Algorithm { get; set; }
    }
}
