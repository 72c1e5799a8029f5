/*
 * Backup shape of a numeric sample, adding its measured value to the base fields.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Core.DataManagers.Model
{
    [DataContract]
    public class NumericMetricDataSampleBackupContract : MetricDataSampleBackupContract
    {
        [DataMember]
        public double Value { get; set; }
    }
}
