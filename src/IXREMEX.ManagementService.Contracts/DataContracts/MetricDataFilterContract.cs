/*
 * Defines a query over metric data. It has the same date, count and Last fields as
 * IntervalFilterContract, but takes a list of filter items instead of a single Id. Nullable bounds
 * and Count are null when unset.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    [KnownType(typeof(MetricDataFilterItemContract))]
    public class MetricDataFilterContract
    {
        [DataMember]
        public List<MetricDataFilterItemContract> Filters { get; set; }

        [DataMember]
        public DateTime? DateFrom { get; set; }

        [DataMember]
        public DateTime? DateTo { get; set; }

        [DataMember]
        public int? Count { get; set; }

        [DataMember]
        public bool Last { get; set; }
    }
}
