/*
 * Defines a metric sample that carries a log message and its level. MetricDataContract lists it as
 * a KnownType, so it can be sent in the base type's place.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class LogMetricDataContract : MetricDataContract
    {
        [DataMember]
        public virtual string Message { get; set; }

        [DataMember]
        public virtual LogLevelTypeContract LogLevelType { get; set; }
    }
}
