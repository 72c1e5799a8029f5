/*
 * Creates Quartz job instances for the scheduler: the one supported job type gets its backup
 * metrics data manager from the shared container, and any other type throws NotSupportedException.
 */
using System;

using Quartz;
using Quartz.Spi;

using IXREMEX.ManagementService.Core.DataManagers;
using IXREMEX.ManagementService.Core.Jobs;

namespace IXREMEX.ManagementService
{
    public class CastleJobFactory : IJobFactory
    {
        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            if (bundle.JobDetail.JobType == typeof(MoveMeasuredDataToBlobJob))
            {
                return new MoveMeasuredDataToBlobJob(Container.Instance.Resolve<BackupMetricsDataManager>());
            }

            throw new NotSupportedException();
        }

        public void ReturnJob(IJob job)
        {
        }
    }
}
