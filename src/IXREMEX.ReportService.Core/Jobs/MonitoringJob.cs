/*
 * Runs as a Quartz job that samples every built-in metric and every custom metric against one
 * shared UTC time and gathers the results as metric contracts. It then passes the batch to the
 * service manager, followed by the manager's response-time scheduling call. Custom metrics also
 * receive the previous run time, which is kept in a static field shared by all instances of this
 * job. Runs that fire more than a second late are skipped before anything is sampled.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using Quartz;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ReportService.BasicMetrics;
using IXREMEX.ReportService.CustomMetricBase;

#endregion

namespace IXREMEX.ReportService.Core.Jobs
{
    [DisallowConcurrentExecution]
    public class MonitoringJob : IJob
    {
        #region Private fields

        private readonly List<IMetric> _metrics;

        private readonly List<CustomMetric> _customMetrics;

        private readonly ServiceManager _serviceManager;

        /// <summary>
        /// Static, so it persists across the separate job instances Quartz may create for each
        /// fire; it is set at type initialization, so the first custom sample spans the time since
        /// the class was first used.
        /// </summary>
        private static DateTime _lastRunDate = DateTime.UtcNow;

        #endregion

        #region Public constructors

        public MonitoringJob(IEnumerable<IMetric> metrics, IEnumerable<CustomMetric> customMetrics, ServiceManager serviceManager)
            : base()
        {
            // Materialized once, so each run iterates fixed lists instead of re-enumerating the
            // injected sequences.
            _metrics = metrics.ToList();
            _customMetrics = customMetrics.ToList();
            _serviceManager = serviceManager;
        }

        #endregion

        #region Implementations of IJob

        public async Task Execute(IJobExecutionContext context)
        {
            if (IsMissedFire(context, offsetMilliseconds: 1000)) { return; }

            DateTime now = DateTime.UtcNow;
            var metricsDataContracts = new List<MetricDataContract>();
            foreach (IMetric metric in _metrics)
            {
                metricsDataContracts.AddRange(metric.GetSample(now));
            }

            foreach (CustomMetric customMetric in _customMetrics)
            {
                // A null sample means the custom metric has nothing to report this run, and it is
                // left out of the batch.
                double? sample = customMetric.GetSample(now, _lastRunDate);
                if (sample != null)
                {
                    // Custom results are wrapped as numeric contracts tagged Custom and stamped
                    // with the shared time; ServiceInstanceId is not set here.
                    metricsDataContracts.Add(
                        new NumericMetricDataContract()
                        {
                            Value = sample.Value,
                            CustomMetricUniqueIdentifier = customMetric.UniqueIndentifier,
                            Date = now,
                            TypeContract = MetricDataTypeContract.Custom
                        });
                }
            }

            // Updated only after every metric has been sampled, so all custom metrics in a run see
            // the same previous time; a skipped late fire leaves it unchanged, so the next window
            // covers the longer span.
            _lastRunDate = now;


            _serviceManager.SendMeasuredMetricForRegisteredServices(metricsDataContracts);
            _serviceManager.ScheduleResponseTimeJobForAllInstances();
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// Same rule as in CommandsJob: a fire more than offsetMilliseconds after its scheduled
        /// time is treated as missed.
        /// </summary>
        private static bool IsMissedFire(IJobExecutionContext context, int offsetMilliseconds)
        {
            if (!context.ScheduledFireTimeUtc.HasValue) { return false; }

            DateTimeOffset scheduled = context.ScheduledFireTimeUtc.Value;
            DateTimeOffset fired = context.FireTimeUtc;

            return fired.Subtract(scheduled).TotalMilliseconds > offsetMilliseconds;
        }

        #endregion
    }
}
