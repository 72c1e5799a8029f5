/*
 * Backup shape of a log sample: the base date and metric id, plus the log text and its level.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Core.DataManagers.Model
{
    [DataContract]
    public class LogMetricDataSampleBackupContract : MetricDataSampleBackupContract
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public virtual LogLevelTypeBackupContract LogLevelType { get; set; }
    }
}
