using Quartz;
using IXREMEX.ManagementService.Core.DataManagers;

namespace IXREMEX.ManagementService.Core.Jobs
{
    [DisallowConcurrentExecution]
    public class MoveMeasuredDataToBlobJob : IJob
    {
        private readonly BackupMetricsDataManager _backupMetricsDataManager;

        public MoveMeasuredDataToBlobJob(BackupMetricsDataManager backupMetricsDataManager)
        {
            _backupMetricsDataManager = backupMetricsDataManager;
        }

        public void Execute(IJobExecutionContext context)
        {
            _backupMetricsDataManager.MoveOldMetricsDataToBlob();
        }
    }
}
