/*
 * Creates the Quartz job object each time a trigger fires, matching the job's type against four
 * known job classes and feeding each constructor with components resolved from the shared
 * container; any other type is rejected with an exception.
 */
using System;
using Quartz;
using Quartz.Spi;
using IXREMEX.ReportService.BasicMetrics;
using IXREMEX.ReportService.Core;
using IXREMEX.ReportService.Core.Jobs;
using IXREMEX.ReportService.CustomMetricBase;

namespace IXREMEX.ReportService
{
  public class CastleJobFactory : IJobFactory
  {
    #region public methods
    public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
    {
      var jobType = bundle.JobDetail.JobType;
      // Matching uses exact type equality, so a subclass of a listed job falls through to the
      // exception.
      if (jobType == typeof(MonitoringJob))
        return new MonitoringJob(
          Container.Instance.ResolveAll<IMetric>(),
          Container.Instance.ResolveAll<CustomMetric>(),
          Container.Instance.Resolve<ServiceManager>());
      if (jobType == typeof(CommandsJob))
        return new CommandsJob(Container.Instance.Resolve<ServiceManager>());
      if (jobType == typeof(MonitorResponseTimeJob))
        return new MonitorResponseTimeJob(Container.Instance.Resolve<ServiceManager>());
      if (jobType == typeof(StatusJob))
        return new StatusJob(Container.Instance.Resolve<ServiceManager>());
      throw new NotSupportedException("Not supported job type");
    }

    /// <summary>
    /// Quartz hands finished jobs back here; nothing is pooled or disposed.
    /// </summary>
    public void ReturnJob(IJob job)
    {
    }
    #endregion
  }
}
