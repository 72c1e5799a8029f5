/*
 * Base backup shape with a sample's date and measured metric id; the KnownType attributes let the
 * JSON serializer handle the numeric and log subtypes through this type.
 */
using System;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Core.DataManagers.Model
{
    [DataContract]
    [KnownType(typeof(NumericMetricDataSampleBackupContract))]
    [KnownType(typeof(LogMetricDataSampleBackupContract))]
    public class MetricDataSampleBackupContract
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public int MeasuredMetricId { get; set; }
    }
}
