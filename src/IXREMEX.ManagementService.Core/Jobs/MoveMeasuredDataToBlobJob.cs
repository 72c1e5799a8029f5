/*
 * Runs as a scheduled Quartz job. Each execution calls
 * BackupMetricsDataManager.MoveOldMetricsDataToBlob synchronously and then reports completion.
 */
using System.Threading.Tasks;
using Quartz;
using IXREMEX.ManagementService.Core.DataManagers;

namespace IXREMEX.ManagementService.Core.Jobs
{
    /// <summary>
    /// Quartz does not run this job definition twice at once, so overlapping triggers cannot call
    /// the manager concurrently.
    /// </summary>
    [DisallowConcurrentExecution]
    public class MoveMeasuredDataToBlobJob : IJob
    {
        private readonly BackupMetricsDataManager _backupMetricsDataManager;

        public MoveMeasuredDataToBlobJob(BackupMetricsDataManager backupMetricsDataManager)
        {
            _backupMetricsDataManager = backupMetricsDataManager;
        }

        public Task Execute(IJobExecutionContext context)
        {
            _backupMetricsDataManager.MoveOldMetricsDataToBlob();
            return Task.CompletedTask;
        }
    }
}
