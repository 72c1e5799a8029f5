/*
 * Runs as a Quartz job: on each trigger it asks the service manager to handle commands, but skips
 * any run that fired more than a second after its scheduled time. DisallowConcurrentExecution
 * keeps two runs of this job detail from overlapping.
 */
using System;

using System.Threading.Tasks;
using Quartz;

namespace IXREMEX.ReportService.Core.Jobs
{
    [DisallowConcurrentExecution]
    public class CommandsJob : IJob
    {
        #region Private fields

        private readonly ServiceManager _serviceManager;

        #endregion

        #region Public constructors

        public CommandsJob(ServiceManager serviceManager)
        {
            _serviceManager = serviceManager;
        }

        #endregion

        #region Implementations of IJob

        public async Task Execute(IJobExecutionContext context)
        {
            if (IsMissedFire(context, offsetMilliseconds: 1000)) { return; }

            _serviceManager.ManageCommands();
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// A fire counts as missed when it began more than offsetMilliseconds after its scheduled
        /// time; for example, scheduled at 0 ms and fired at 1500 ms gives 1500 &gt; 1000, so the
        /// run is skipped. With no scheduled time, the fire is never treated as missed.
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
