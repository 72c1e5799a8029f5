/*
 * Pairs one filter item with a list of metric samples, so that a query with several filter items
 * can return one group per item.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class GroupedMetricDataSamplesContract
    {
        [DataMember]
        public MetricDataFilterItemContract MetricDataFilterItem { get; set; }

        [DataMember]
        public List<MetricDataContract> MetricDataContracts { get; set; }
    }
}
