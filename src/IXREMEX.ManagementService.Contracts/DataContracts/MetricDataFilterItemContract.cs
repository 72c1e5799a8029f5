/*
 * Defines one selector in a metric query, made of a metric type, a custom identifier, an id, a
 * source mode and a data mode. Equality and hashing both use exactly these five fields, so equal
 * items hash alike and can serve as dictionary keys. ToString gives a readable key. The properties
 * stay settable, so an item must not change while it is a key in a hash set or dictionary.
 */
using System;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class MetricDataFilterItemContract : IEquatable<MetricDataFilterItemContract>
    {
        [DataMember]
        public MetricDataTypeContract MetricDataType { get; set; }

        [DataMember]
        public string CustomMetricUniqueIndentifier { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public MetricDataFilterItemSourceModeContract SourceMode { get; set; }

        [DataMember]
        public MetricDataFilterItemDataModeContract DataMode { get; set; }

        public bool Equals(MetricDataFilterItemContract other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The static string.Equals treats two null identifiers as equal.
            return MetricDataType == other.MetricDataType && string.Equals(CustomMetricUniqueIndentifier, other.CustomMetricUniqueIndentifier) && Id == other.Id && SourceMode == other.SourceMode && DataMode==other.DataMode;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so a subclass instance never equals a base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((MetricDataFilterItemContract) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int) MetricDataType;
                // Example for Cpu, a null identifier, Id 5, Service and Average: the steps give 0,
                // 0, 5, 1985, then 788045 xor 1 = 788044. The unchecked block lets large products
                // wrap instead of throwing.
                hashCode = (hashCode*397) ^ (CustomMetricUniqueIndentifier != null ? CustomMetricUniqueIndentifier.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ Id;
                hashCode = (hashCode*397) ^ (int) SourceMode;
                hashCode = (hashCode * 397) ^ (int)DataMode;
                return hashCode;
            }
        }

        public override string ToString()
        {
            string res = string.Format("{0}_{1}_{2}_{3}", SourceMode, Id, DataMode,MetricDataType);
            // Only Custom appends the identifier. For example, ServiceInstance, Id 12, All and Cpu
            // give ServiceInstance_12_All_Cpu. For other types the identifier is left out of the
            // text, although Equals still compares it.
            if(MetricDataType == MetricDataTypeContract.Custom)
                res += string.Format("_{0}",CustomMetricUniqueIndentifier);
            return res;
        }
    }
}
