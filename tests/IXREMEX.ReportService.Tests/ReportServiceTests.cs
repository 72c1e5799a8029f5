/*
 * Integration tests that run against the report service started by ReportServiceFixture and the
 * management service on port 8702. Rest reaches the management service's JSON endpoints, and
 * _report reaches the report service's SOAP contract. Run executes a Quartz job once,
 * synchronously, because the fixture keeps the scheduler paused. Most tests first call Register to
 * get a fresh instance id, then drive jobs or ServiceManager methods and check the outcome through
 * REST, SOAP or the repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using Castle.MicroKernel.Registration;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ReportService.Contracts.DataContracts;
using IXREMEX.ReportService.Contracts.Services;
using IXREMEX.ReportService.Core;
using IXREMEX.ReportService.Core.Client;
using IXREMEX.ReportService.Core.Jobs;
using IXREMEX.ReportService.CustomMetricBase;
using IXREMEX.ReportService.DataEntities.Entities;
using IXREMEX.ReportService.DataEntities.Repositories;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using Quartz.Spi;
using Xunit;
using Op = IXREMEX.ReportService.DataEntities.Entities.ChangeStateCommandOperationType;
using Status = IXREMEX.ManagementService.Contracts.DataContracts.ServiceStatusTypeDataContract;

namespace IXREMEX.ReportService.Tests
{
    [Collection("report")]
    public class ReportServiceTests
    {
        private const string ClientService = "http://127.0.0.1:8702/ClientService";
        private const string Example = "IXREMEX.CustomMetricExample.LoadAverage";
        private readonly IReportService _report;
        /// <summary>
        /// Resolved from Container.Instance in this process, which is where the fixture started the
        /// report service.
        /// </summary>
        private readonly ServiceRepository _repository = Container.Instance.Resolve<ServiceRepository>();
        private readonly ServiceManager _manager = Container.Instance.Resolve<ServiceManager>();

        public ReportServiceTests(ReportServiceFixture fixture)
        {
            _report = fixture.Report;
        }

        /// <summary>
        /// With a body, WebClient.UploadString POSTs the JSON; without one, DownloadString GETs the
        /// path. Either way, the reply is read back as T with the DataContract JSON serializer. For
        /// example, Rest&lt;bool&gt;("/serviceinstancestatuschange", op) posts op and parses
        /// "true".
        /// </summary>
        private static T Rest<T>(string path, object body = null)
        {
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                var json = body == null ? web.DownloadString(ClientService + path) : web.UploadString(ClientService + path, Json(body));
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));
            }
        }

        private static string Json(object body)
        {
            var stream = new MemoryStream();
            // The serializer is built for the body's runtime type, so the JSON holds the members
            // of the concrete contract passed in.
            new DataContractJsonSerializer(body.GetType()).WriteObject(stream, body);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Each call creates a new "report-test" service over REST and registers a new instance of
        /// it with the report service, so tests never share an instance. Passing a name switches to
        /// the Windows-service registration contract.
        /// </summary>
        private int Register(string windowsServiceName = null)
        {
            var serviceId = Rest<ServiceContract>("/service", new ServiceContract { Name = "report-test" }).Id;
            var register = windowsServiceName == null
                ? new RegisterServiceInstanceContract { ServiceId = serviceId }
                : new RegisterWindowsServiceInstanceContract { ServiceId = serviceId, ServiceName = windowsServiceName };
            return _report.RegisterServiceInstance(register).InstanceId;
        }

        /// <summary>
        /// Builds a one-off job detail whose ServiceInstanceIdKey data is serviceInstanceId (0 by
        /// default) and a fired bundle with "now" for both fire times. CastleJobFactory creates the
        /// job, so its dependencies come from the container. Execute is waited on, so the job's
        /// effects are visible when Run returns.
        /// </summary>
        private static void Run<TJob>(int serviceInstanceId = 0) where TJob : IJob
        {
            var now = DateTimeOffset.UtcNow;
            var detail = JobBuilder.Create<TJob>().UsingJobData(MonitorResponseTimeJob.ServiceInstanceIdKey, serviceInstanceId).Build();
            var bundle = new TriggerFiredBundle(detail, new SimpleTriggerImpl("test"), null, false, now, now, null, null);
            var job = new CastleJobFactory().NewJob(bundle, null);
            job.Execute(new JobExecutionContextImpl(null, bundle, job)).Wait();
        }

        private static Status StatusOf(int serviceInstanceId)
        {
            return Rest<ServiceInstanceContract>("/serviceinstance?serviceInstanceId=" + serviceInstanceId).Status;
        }

        /// <summary>
        /// Saves one text item, "greeting" = "hello", over REST. It returns the id it was given so
        /// that it can wrap Register, as in ChangeConfiguration(Register()).
        /// </summary>
        private static int ChangeConfiguration(int serviceInstanceId)
        {
            Rest<bool>("/serviceinstanceconfiguration", new ServiceInstanceConfigurationSaveContract { ServiceInstanceId = serviceInstanceId, ServiceInstanceConfigurationItems = new List<ConfigurationItemContract> { new TextConfigurationItemContract { Name = "greeting", Value = "hello", ModifiedDate = DateTime.UtcNow } } });
            return serviceInstanceId;
        }

        private static List<MetricDataContract> Samples(int count)
        {
            // Gives count Cpu samples with values 0 to count - 1. A count of 0 gives an empty
            // list, and a negative count makes Enumerable.Range throw ArgumentOutOfRangeException.
            return Enumerable.Range(0, count).Select(i => (MetricDataContract)new NumericMetricDataContract { Date = DateTime.UtcNow, TypeContract = MetricDataTypeContract.Cpu, Value = i }).ToList();
        }

        /// <summary>A plug-in's custom metric that keeps the dates it is given.</summary>
        public class DateRecordingMetric : CustomMetric
        {
            /// <summary>
            /// Each entry is (actualDate, lastRunDate) in call order.
            /// </summary>
            public readonly List<Tuple<DateTime, DateTime>> Calls = new List<Tuple<DateTime, DateTime>>();

            public override string Name => "dates";

            public override string UniqueIndentifier => "report-test-dates";

            public override double? GetSample(DateTime actualDate, DateTime lastRunDate)
            {
                Calls.Add(Tuple.Create(actualDate, lastRunDate));
                // Returning null yields no sample value. The metric exists only to record the
                // dates it receives.
                return null;
            }
        }

        [Fact]
        public void MonitoringJob_ForwardsBasicAndCustomSamplesOfEveryInstanceOfTheStartedService()
        {
            var id = Register();
            Assert.True(_report.IsInstanceAssociated(id));
            Assert.True(_report.IsCustomMetricRegistered(Example));
            var dates = new DateRecordingMetric();
            // Registers this instance in the container as a CustomMetric component next to any
            // metric already registered there.
            Container.Instance.Register(Component.For<CustomMetric>().Instance(dates));
            for (var i = 0; i < 3; i++)
            {
                Run<MonitoringJob>(); // 3 x 9 samples of this instance alone pass minLogsCountBeforeSend (20)
            }
            // each run gives its own date and the date of the run before
            Assert.Equal(3, dates.Calls.Count);
            // Zip pairs each call with the one before it: call 2 with call 1, and call 3 with call
            // 2. Each pair must show lastRunDate equal to the previous actualDate and a later
            // actualDate.
            Assert.All(dates.Calls.Skip(1).Zip(dates.Calls, (call, before) => call.Item2 == before.Item1 && call.Item1 > call.Item2), Assert.True);
            var types = Rest<List<MeasuredMetricDataContract>>("/serviceinstancemetric?serviceInstanceId=" + id).Select(x => x.TypeContract);
            // The first eight MetricDataTypeContract values plus Custom. Superset checks that
            // every type returned lies in this set, not that each of them appears.
            var expected = Enumerable.Range(0, 8).Cast<MetricDataTypeContract>().Concat(new[] { MetricDataTypeContract.Custom });
            Assert.Superset(new HashSet<MetricDataTypeContract>(expected), new HashSet<MetricDataTypeContract>(types));
            Assert.Equal(Environment.ProcessorCount, Rest<HardwareConfigurationContract>("/hardwareconfiguration?serviceInstanceId=" + id).CpuCores);
        }

        [Fact]
        public void CommandsJob_BringsAConfigurationChangeToGetCommands()
        {
            // The configuration change is saved before CommandsJob runs, so the job finds exactly
            // one pending command for this instance.
            var id = ChangeConfiguration(Register());
            Run<CommandsJob>();
            var commands = _report.GetCommands(id);
            Assert.IsType<ConfigurationChangedCommandDataContract>(Assert.Single(commands));
            // Removing the commands it was given must leave none for the instance.
            _report.RemoveCommands(commands);
            Assert.Empty(_report.GetCommands(id));
        }

        [Fact]
        public void StatusJob_StopsTheNamedServiceAskedThroughTheRestApiAndReportsIt()
        {
            // A Guid makes the Windows service name unique for each run.
            var id = Register("report-test-" + Guid.NewGuid());
            // This first StatusJob runs before any stop is requested. The stop request is then
            // posted with the instance id in ServiceId, CommandsJob brings it to the report
            // service, and two further StatusJob runs must report Stopping and then Stopped.
            Run<StatusJob>();
            Rest<bool>("/serviceinstancestatuschange", new ServiceInstanceStatusChangeOperationDataContract { ServiceId = id, Operation = ServiceStatusOperationTypeDataContract.Stop });
            Run<CommandsJob>();
            Run<StatusJob>();
            Assert.Equal(Status.Stopping, StatusOf(id));
            Run<StatusJob>();
            Assert.Equal(Status.Stopped, StatusOf(id));
        }

        [Fact]
        public void MonitorResponseTimeJob_TimesAnHttpGetOfAnEnabledInstance()
        {
            var id = Register();
            // The URL to time is the management service's own REST /service endpoint.
            Assert.True(_report.EnableResponseTimeMonitoring(id, ClientService + "/service"));
            Assert.True(_report.IsResponseTimeMonitoringEnabled(id));
            // The instance id travels to the job as its ServiceInstanceIdKey data.
            Run<MonitorResponseTimeJob>(id);
            Assert.Contains(_repository.GetMetricsSamples(), x => x.ServiceInstanceId == id && x.MetricValueType == MetricValueType.ResponseTime);
            Assert.True(_report.DisableResponseTimeMonitoring(id));
            Assert.False(_report.IsResponseTimeMonitoringEnabled(id));
        }

        [Fact]
        public void ManageCommands_SkipsACommandAlreadyStored()
        {
            var id = ChangeConfiguration(Register());
            // Fetches the configuration-change command straight from the management service and
            // stores a copy with the same ServerCommandId before ManageCommands runs. Single then
            // checks that ManageCommands added no second copy.
            var command = new ManagementServiceClient().GetCommands(new List<ServiceInstanceContract> { new ServiceInstanceContract { InstanceId = id } }).Single();
            _repository.Add(new ConfigurationChangedCommand { ServerCommandId = command.CommmandId, Date = command.Date, RegisteredServiceInstance = _repository.GetRegisteredServiceInstance(id) });
            _manager.ManageCommands();
            Assert.Single(_report.GetCommands(id));
        }

        /// <summary>
        /// Each operation is stored as a ChangeStateCommand and followed by one
        /// CheckAndChangeInstancesStatus call. For example, Stop, Stop gives Stopping after the
        /// first pass and Stopped after the second, while Stop, Start ends in Starting.
        /// </summary>
        [Theory]
        [InlineData(new[] { Op.Stop }, Status.Stopping)]
        [InlineData(new[] { Op.Stop, Op.Stop }, Status.Stopped)]
        [InlineData(new[] { Op.Stop, Op.Start }, Status.Starting)]
        [InlineData(new[] { Op.Restart }, Status.Restarting)]
        [InlineData(new[] { Op.Start }, Status.Running)]
        public void CheckAndChangeInstancesStatus_ReportsWhatItDidElseTheServiceStatus(Op[] operations, Status expected)
        {
            var id = Register("report-test-" + Guid.NewGuid());
            foreach (var operation in operations)
            {
                _repository.Add(new ChangeStateCommand { OperationType = operation, Date = DateTime.UtcNow, RegisteredServiceInstance = _repository.GetRegisteredServiceInstance(id) });
                _manager.CheckAndChangeInstancesStatus();
            }
            Assert.Equal(expected, StatusOf(id));
        }

        [Fact]
        public void SendMetricData_KeepsSamplesUntilMinLogsCountBeforeSendWait()
        {
            var instance = new ServiceInstanceContract { InstanceId = Register() };
            // Tops the store up to 19 samples, whatever it already held. For example, if it holds
            // 4, 15 are sent. The 20th sample sent next must empty the store.
            _report.SendMetricData(instance, Samples(19 - _repository.GetMetricSamplesCount()));
            Assert.Equal(19, _repository.GetMetricSamplesCount());
            _report.SendMetricData(instance, Samples(1));
            Assert.Equal(0, _repository.GetMetricSamplesCount());
        }

        [Fact]
        public void CustomMetricLoader_LoadsTheCustomMetricsOfTheListedDlls()
        {
            // A listed DLL that does not exist adds no metric and throws nothing. The example
            // plug-in must yield exactly one metric, whose sample is non-negative.
            var metric = Assert.Single(new CustomMetricLoader(new[] { "IXREMEX.ReportService.CustomMetricExample.dll", "missing.dll" }).LoadCustomMetrics());
            Assert.Equal(Example, metric.UniqueIndentifier);
            Assert.True(metric.GetSample(DateTime.UtcNow, DateTime.UtcNow) >= 0);
            // a plug-in that exports other public types beside its metric
            Assert.Equal("report-test-dates", Assert.Single(new CustomMetricLoader(new[] { "IXREMEX.ReportService.Tests.dll" }).LoadCustomMetrics()).UniqueIndentifier);
        }
    }
}
