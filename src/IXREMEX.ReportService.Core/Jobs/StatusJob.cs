using System;

using System.Threading.Tasks;
using Quartz;

using IXREMEX.ReportService.Core;
using IXREMEX.ReportService.Core.Client;

namespace IXREMEX.ReportService.Core.Jobs
{
    /// <summary>
    /// Quartz will not start this job while a previous run of it is still in progress.
    /// </summary>
    [DisallowConcurrentExecution]
    public class StatusJob : IJob
    {
        #region Private fields

        private readonly ServiceManager _serviceManager;

        #endregion

        #region Public constructors

        public StatusJob(ServiceManager serviceManager)
        {
            _serviceManager = serviceManager;
        }

        #endregion

        #region Implementations of IJob

        public async Task Execute(IJobExecutionContext context)
        {
            // Same one-second lateness rule as the other jobs: late runs are dropped.
            if (IsMissedFire(context, offsetMilliseconds: 1000)) { return; }

            _serviceManager.CheckAndChangeInstancesStatus();
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// True when firing lagged the schedule by more than offsetMilliseconds. A run without a
        /// scheduled time always proceeds.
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
