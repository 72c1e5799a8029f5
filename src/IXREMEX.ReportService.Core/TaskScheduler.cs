/*
 * Owns one Quartz scheduler that starts on construction and runs three repeating jobs (metrics,
 * commands and status) at intervals given in milliseconds. It also runs one-shot response-time
 * jobs on demand. The shown jobs take constructor arguments and have no parameterless constructor,
 * so a suitable factory must be set through SetJobFactory before any of them fires. Disposal
 * deletes the metrics job, then shuts the scheduler down and waits for running jobs to finish.
 */
#region Using directives

using System;

using Quartz;
using Quartz.Impl;
using Quartz.Spi;

using IXREMEX.ReportService.Core.Jobs;

using TimeSpan = System.TimeSpan;

#endregion

namespace IXREMEX.ReportService.Core
{
    public class TaskScheduler : IDisposable
    {
        #region Private constants

        private const string MetricJobKey = "MetricJob";

        private const string CommandsJobKey = "CommandsJobKey";

        private const string StatusJobKey = "StatusJobKey";

        #endregion

        #region Private fields

        private readonly IScheduler _scheduler;

        private readonly int _commandsRefreshInterval;

        private readonly int _measureMetricsInterval;

        private readonly int _statusRefreshInterval;

        #endregion

        #region Public constructors

        public TaskScheduler(int commandsRefreshInterval, int measureMetricsInterval, int statusRefreshInterval)
        {
            _commandsRefreshInterval = commandsRefreshInterval;
            _measureMetricsInterval = measureMetricsInterval;
            _statusRefreshInterval = statusRefreshInterval;
            // Blocks on the default scheduler from StdSchedulerFactory and starts it at once,
            // before any job is scheduled; jobs added later begin firing as soon as their triggers
            // allow.
            _scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
            _scheduler.Start().Wait();
        }

        #endregion

        #region Implementations of IDisposable

        public void Dispose()
        {
            // Only the metrics job is deleted explicitly; the Shutdown call then blocks until all
            // executing jobs complete.
            if (_scheduler.CheckExists(new JobKey(MetricJobKey)).Result)
            {
                _scheduler.DeleteJob(new JobKey(MetricJobKey)).Wait();
            }
            _scheduler.Shutdown(waitForJobsToComplete: true).Wait();
        }

        #endregion

        #region Public methods

        public void SetJobFactory(IJobFactory jobFactory)
        {
            _scheduler.JobFactory = jobFactory;
        }

        /// <summary>
        /// The three jobs get fixed identities, so a second call adds jobs whose keys already
        /// exist, and Quartz rejects them.
        /// </summary>
        public void ScheduleJobs()
        {
            IJobDetail metricsJob = JobBuilder.Create<MonitoringJob>().WithIdentity(MetricJobKey).Build();
            // The interval is in milliseconds, so 5000 fires every five seconds; the misfire
            // instruction makes a late trigger skip to its next regular slot instead of firing at
            // once to catch up.
            ITrigger metricsTrigger =
                TriggerBuilder.Create()
                              .WithSimpleSchedule(s => s
                                                           .WithInterval(TimeSpan.FromMilliseconds(_measureMetricsInterval))
                                                           .RepeatForever()
                                                           .WithMisfireHandlingInstructionNextWithRemainingCount())
                              .Build();
            _scheduler.ScheduleJob(metricsJob, metricsTrigger).Wait();

            IJobDetail commandsJob = JobBuilder.Create<CommandsJob>().WithIdentity(CommandsJobKey).Build();
            ITrigger commandsTrigger =
                TriggerBuilder.Create()
                              .WithSimpleSchedule(s => s
                                                           .WithInterval(TimeSpan.FromMilliseconds(_commandsRefreshInterval))
                                                           .RepeatForever()
                                                           .WithMisfireHandlingInstructionNextWithRemainingCount())
                              .Build();
            _scheduler.ScheduleJob(commandsJob, commandsTrigger).Wait();

            IJobDetail statusJob = JobBuilder.Create<StatusJob>().WithIdentity(StatusJobKey).Build();
            ITrigger statusTrigger = TriggerBuilder.Create()
                                                   .WithSimpleSchedule(s => s
                                                                                .WithInterval(TimeSpan.FromMilliseconds(_statusRefreshInterval))
                                                                                .RepeatForever()
                                                                                .WithMisfireHandlingInstructionNextWithRemainingCount())
                                                   .Build();
            _scheduler.ScheduleJob(statusJob, statusTrigger).Wait();
        }

        /// <summary>
        /// The job and trigger get no identity, so Quartz generates unique keys and repeated calls
        /// for the same instance do not collide; the trigger fires once, immediately.
        /// </summary>
        public void ScheduleMonitorResponseTimeJob(int serviceInstanceId)
        {
            IJobDetail job = JobBuilder.Create<MonitorResponseTimeJob>().Build();
            // MonitorResponseTimeJob reads this value back from its merged job data map under the
            // same key.
            job.JobDataMap.Put(MonitorResponseTimeJob.ServiceInstanceIdKey, serviceInstanceId);
            ITrigger trigger = TriggerBuilder.Create().StartNow().Build();
            _scheduler.ScheduleJob(job, trigger).Wait();
        }

        #endregion
    }
}
