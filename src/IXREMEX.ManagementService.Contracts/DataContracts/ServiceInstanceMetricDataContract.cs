/*
 * Attaches one metric sample to a service instance id. The sample may be any MetricDataContract
 * subclass that the base type declares as known.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class ServiceInstanceMetricDataContract
    {
        [DataMember]
        public int ServiceInstanceId { get; set; }

        [DataMember]
        public MetricDataContract MetricData { get; set; }
    }
}
