/*
 * Runs as a one-shot Quartz job that reads a service instance id from its merged job data and
 * awaits the service manager's response-time processing for that instance.
 */
using System;

using System.Threading.Tasks;
using Quartz;

namespace IXREMEX.ReportService.Core.Jobs
{
    public class MonitorResponseTimeJob : IJob
    {
        #region Public constants

        public const string ServiceInstanceIdKey = "ServiceInstanceId";

        #endregion

        #region Private fields

        private readonly ServiceManager _serviceManager;

        #endregion

        #region Public constructors

        public MonitorResponseTimeJob(ServiceManager serviceManager)
            : base()
        {
            _serviceManager = serviceManager;
        }

        #endregion

        #region Implementations of IJob

        public async Task Execute(IJobExecutionContext context)
        {
            // The cast expects an int stored under ServiceInstanceIdKey, as
            // TaskScheduler.ScheduleMonitorResponseTimeJob puts there; a missing key or a value of
            // another type makes this line throw.
            int serviceInstanceId = (int)context.MergedJobDataMap[ServiceInstanceIdKey];
            await _serviceManager.ProcessMonitorResponseTime(serviceInstanceId);
        }

        #endregion
    }
}
