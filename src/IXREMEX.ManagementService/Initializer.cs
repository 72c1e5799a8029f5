/*
 * Starts the default Quartz scheduler with CastleJobFactory as its job factory, then registers the
 * measured-data move job on a daily trigger.
 */
using System;

using Quartz;
using Quartz.Impl;
using Quartz.Spi;

using IXREMEX.ManagementService.Core.Jobs;

namespace IXREMEX.ManagementService
{
    public class Initializer
    {
        private const String MoveMeasuredDataToBlobJobKey = "MoveMeasuredDataToBlobJob";
        private static IScheduler _scheduler;

        public static void AppInitialize()
        {
            _scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
            // The factory is set before Start, so every fired job is built by CastleJobFactory,
            // which resolves the job's data manager from the container.
            _scheduler.JobFactory = new CastleJobFactory();
            _scheduler.Start().Wait();

            ScheduleJobs();
        }

        private static void ScheduleJobs()
        {
            var moveMeasuredDataToBlobJob = JobBuilder.Create<MoveMeasuredDataToBlobJob>()
                .WithIdentity(MoveMeasuredDataToBlobJobKey)
                .Build();

            var moveMeasuredDataToBlobJobTrigger = TriggerBuilder.Create()
                .WithDailyTimeIntervalSchedule(s =>
                {
                    // A 24-hour interval starting at 03:00:00 fires once each day at that time.
                    s.WithIntervalInHours(24).OnEveryDay().StartingDailyAt(new TimeOfDay(3, 0, 0));
                }).Build();

            _scheduler.ScheduleJob(moveMeasuredDataToBlobJob, moveMeasuredDataToBlobJobTrigger).Wait();
        }
    }
}
