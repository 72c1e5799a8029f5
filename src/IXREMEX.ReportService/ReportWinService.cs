/*
 * Windows service that wires the scheduler to the container-backed job factory, registers the
 * report service and its custom metrics, schedules the jobs and then exposes ReportService over
 * WCF; stopping disposes the scheduler and closes the host.
 */
using System.ServiceModel;
using System.ServiceProcess;
using IXREMEX.ReportService.CustomMetricBase;
using IXREMEX.ReportService.Core;
using Castle.MicroKernel.Registration;

namespace IXREMEX.ReportService
{
  public class ReportWinService : ServiceBase
  {
    #region fields
    public const string Name = "IXREMEX Report Service";
    private ServiceHost _reportServiceHost;
    private TaskScheduler _scheduler;
    #endregion

    #region constructors
    public ReportWinService()
    {
      ServiceName = Name;
    }
    #endregion

    #region protected methods
    protected override void OnStart(string[] args)
    {
      _scheduler = IXREMEX.ReportService.Container.Instance.Resolve<TaskScheduler>();
      // The factory must be set before ScheduleJobs so that fired jobs get their dependencies from
      // the container.
      _scheduler.SetJobFactory(new CastleJobFactory());
      RegisterReportService();
      // Custom metrics are added to the container before scheduling, so MonitoringJob's ResolveAll
      // of CustomMetric includes them.
      LoadCustomMetrics();
      _scheduler.ScheduleJobs();
      _reportServiceHost = new ServiceHost(typeof(ReportService));
      // The host opens last, so clients reach ReportService only after registration and scheduling
      // are done.
      _reportServiceHost.Open();
    }

    protected override void OnStop()
    {
      _scheduler.Dispose();
      _reportServiceHost.Close();
    }
    #endregion

    #region private methods
    private void RegisterReportService()
    {
      var serviceManager = IXREMEX.ReportService.Container.Instance.Resolve<ServiceManager>();
      serviceManager.RegisterReportService();
    }

    private void LoadCustomMetrics()
    {
      var customMetricLoader = IXREMEX.ReportService.Container.Instance.Resolve<CustomMetricLoader>();
      var customMetrics = customMetricLoader.LoadCustomMetrics();
      foreach (var customMetric in customMetrics)
        IXREMEX.ReportService.Container.Instance.Register(
          Component.For<CustomMetric>().Instance(customMetric)
          );

      var serviceManager = IXREMEX.ReportService.Container.Instance.Resolve<ServiceManager>();
      serviceManager.RegisterCustomMetrics(customMetrics);
    }
    #endregion
  }
}
