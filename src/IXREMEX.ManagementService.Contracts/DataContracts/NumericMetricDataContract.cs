/*
 * Defines a metric sample with a nullable double Value, so a sample can carry no number.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class NumericMetricDataContract : MetricDataContract
    {
        [DataMember]
        public double? Value { get; set; }
    }
}
