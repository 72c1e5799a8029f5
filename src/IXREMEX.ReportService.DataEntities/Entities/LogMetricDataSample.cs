/*
 * Metric sample that carries a log message and its severity level instead of a number.
 */
namespace IXREMEX.ReportService.DataEntities.Entities
{
    public class LogMetricDataSample : MetricDataSample
    {
        public virtual string Message { get; set; }
        public virtual LogLevelType LogLevelType { get; set; }
    }
}
