/*
 * Defines the base of one dated metric sample, with its type, an optional service instance and a
 * custom metric identifier. Numeric and log samples derive from it, and the serializer accepts
 * them through KnownType.
 */
using System;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    [KnownType(typeof(NumericMetricDataContract))]
    [KnownType(typeof(LogMetricDataContract))]
    public class MetricDataContract
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public MetricDataTypeContract TypeContract { get; set; }

        [DataMember]
        public int? ServiceInstanceId { get; set; }

        [DataMember]
        public string CustomMetricUniqueIdentifier { get; set; }
    }
}
