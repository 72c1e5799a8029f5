/*
 * Integration tests of the management service, run against the shared fixture of the "management"
 * collection. Data goes in through the IManagementService proxy from the fixture: registering
 * custom metrics, sending samples, reporting statuses, and reading and removing queued commands.
 * Reads and operator changes go through the static ManagementServiceClient. Each test first
 * creates its own instance with _fixture.NewInstance, works only with that instance's ids, and
 * uses int.MaxValue as an id that nothing has. Two tests reach further: one reads the
 * decisionTrees queue on ActiveMQ, and the other runs the job that moves old samples to blobs and
 * then queries ServiceManager from the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXREMEX.ManagementService;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ManagementService.Contracts.Services;
using IXREMEX.ManagementService.Core;
using IXREMEX.ManagementService.Core.Jobs;
using IXREMEX.ManagementService.Core.QueueManagers;
using IXREMEX.WebClient.Communication;
using Quartz;
using Quartz.Impl.Triggers;
using Quartz.Spi;
using Xunit;
using Container = IXREMEX.ManagementService.Container;

namespace IXREMEX.Tests
{
    /// <summary>
    /// xUnit puts this class in the same "management" collection as WebClientTests, so their tests
    /// don't run in parallel with each other and they share the ManagementServiceFixture.
    /// </summary>
    [Collection("management")]
    public class ManagementServiceTests
    {
        private readonly ManagementServiceFixture _fixture;
        /// <summary>
        /// Proxy for the calls that feed the service and poll it: sending samples and statuses,
        /// registering metrics, and getting and removing commands.
        /// </summary>
        private readonly IManagementService _soap;

        public ManagementServiceTests(ManagementServiceFixture fixture)
        {
            _fixture = fixture;
            _soap = fixture.Soap();
        }

        /// <summary>
        /// Builds a filter with exactly one item and Last set, so that Data can take the single
        /// result. Count defaults to 100, and null drops the limit. Source defaults to
        /// ServiceInstance, so id is an instance id; when Service is passed, id is a service id.
        /// custom picks a custom metric by its unique identifier.
        /// </summary>
        internal static MetricDataFilterContract Filter(int id, MetricDataTypeContract type, MetricDataFilterItemDataModeContract mode, int? count = 100, string custom = null,
            MetricDataFilterItemSourceModeContract source = MetricDataFilterItemSourceModeContract.ServiceInstance)
        {
            return new MetricDataFilterContract
            {
                Count = count,
                Last = true,
                Filters = new List<MetricDataFilterItemContract> { new MetricDataFilterItemContract { Id = id, MetricDataType = type, DataMode = mode, SourceMode = source, CustomMetricUniqueIndentifier = custom } }
            };
        }

        /// <summary>
        /// GetMetricData answers with one entry per filter item. Single fails the test unless
        /// exactly one entry comes back, which holds for filters built by Filter.
        /// </summary>
        private static List<MetricDataContract> Data(MetricDataFilterContract filter)
        {
            return ManagementServiceClient.GetMetricData(filter).Single().MetricDataContracts;
        }

        [Fact]
        public void RegisteredInstanceShowsItsServiceHardwareAndStatus()
        {
            // The test expects NewInstance to register a service with the given name, a Running
            // instance and hardware with 4 cores.
            var instance = _fixture.NewInstance("registered");
            Assert.Equal(4, ManagementServiceClient.GetHardwareConfiguration(instance.InstanceId).CpuCores);
            Assert.Equal(ServiceStatusTypeDataContract.Running, ManagementServiceClient.GetServiceInstance(instance.InstanceId).Status);
            Assert.Equal(instance.InstanceId, ManagementServiceClient.GetServiceInstances(instance.ServiceId).Single().InstanceId);
            Assert.Equal("registered", ManagementServiceClient.GetService(instance.ServiceId).Name);
            Assert.Contains(ManagementServiceClient.GetServices(), x => x.Id == instance.ServiceId);
            // For an id that no instance has, both lookups give null instead of an error.
            Assert.Null(ManagementServiceClient.GetServiceInstance(int.MaxValue));
            Assert.Null(ManagementServiceClient.GetHardwareConfiguration(int.MaxValue));
        }

        [Fact]
        public void SamplesAreStoredUnderTheirMetricsAndQueriedAllOrAveraged()
        {
            var instance = _fixture.NewInstance();
            // A new GUID makes the identifier unique per run, and a second new GUID is one that
            // was never registered.
            var custom = Guid.NewGuid().ToString();
            _soap.RegisterCustomMetrics(new List<CustomMeasuredMetricDataContract> { new CustomMeasuredMetricDataContract { Name = "queue", UniqueIdentifier = custom } });
            Assert.True(_soap.IsCustomMetricRegistered(custom));
            Assert.False(_soap.IsCustomMetricRegistered(Guid.NewGuid().ToString()));
            // Going two seconds back keeps every sample inside the ten one-second points asked for
            // in Average mode below.
            var date = DateTime.UtcNow.AddSeconds(-2);
            // The batch mixes valid samples with a Cpu sample that has no Value and one sample for
            // an instance that doesn't exist. The Cpu query below still expects only 10 and 30
            // back for this instance.
            _soap.SendMetricData(new List<ServiceInstanceMetricDataContract>
            {
                ManagementServiceFixture.Sample(instance.InstanceId, MetricDataTypeContract.Cpu, date, 10),
                ManagementServiceFixture.Sample(instance.InstanceId, MetricDataTypeContract.Cpu, date, 30),
                ManagementServiceFixture.Sample(instance.InstanceId, MetricDataTypeContract.Custom, date, 5, custom),
                new ServiceInstanceMetricDataContract { ServiceInstanceId = instance.InstanceId, MetricData = new NumericMetricDataContract { Date = date, TypeContract = MetricDataTypeContract.Cpu } },
                new ServiceInstanceMetricDataContract { ServiceInstanceId = instance.InstanceId, MetricData = new LogMetricDataContract { Date = date, TypeContract = MetricDataTypeContract.Log, Message = "disk full", LogLevelType = LogLevelTypeContract.Error } },
                ManagementServiceFixture.Sample(int.MaxValue, MetricDataTypeContract.Cpu, date, 1)
            });

            var metrics = ManagementServiceClient.GetServiceInstanceMetrics(instance.InstanceId);
            // Several Cpu samples still make one Cpu metric, so the instance has exactly three
            // metrics. Sorting by enum value makes the comparison independent of the order in
            // which they are returned.
            Assert.Equal(new[] { MetricDataTypeContract.Cpu, MetricDataTypeContract.Log, MetricDataTypeContract.Custom }, metrics.Select(x => x.TypeContract).OrderBy(x => x).ToArray());
            Assert.Equal("queue", metrics.OfType<CustomMeasuredMetricDataContract>().Single().Name);
            // The service has only this one instance, so its metrics are the same three.
            Assert.Equal(3, ManagementServiceClient.GetServiceMetrics(instance.ServiceId).Count);

            Assert.Equal(new double?[] { 10, 30 }, Data(Filter(instance.InstanceId, MetricDataTypeContract.Cpu, MetricDataFilterItemDataModeContract.All)).Cast<NumericMetricDataContract>().Select(x => x.Value).OrderBy(x => x));
            // With Service as the source, the id is the service id, and both Cpu samples of its
            // instance are counted.
            Assert.Equal(2, Data(Filter(instance.ServiceId, MetricDataTypeContract.Cpu, MetricDataFilterItemDataModeContract.All, source: MetricDataFilterItemSourceModeContract.Service)).Count);
            Assert.Equal(5, ((NumericMetricDataContract)Data(Filter(instance.InstanceId, MetricDataTypeContract.Custom, MetricDataFilterItemDataModeContract.All, custom: custom)).Single()).Value);
            Assert.Equal("disk full", ((LogMetricDataContract)Data(Filter(instance.InstanceId, MetricDataTypeContract.Log, MetricDataFilterItemDataModeContract.All)).Single()).Message);

            // Average mode with count 10 returns ten points one second apart. Both Cpu samples
            // fall into the same second, so exactly one point is set, to (10 + 30) / 2 = 20, and
            // the other nine are null.
            var averages = Data(Filter(instance.InstanceId, MetricDataTypeContract.Cpu, MetricDataFilterItemDataModeContract.Average, 10)).Cast<NumericMetricDataContract>().ToList();
            Assert.Equal(10, averages.Count);
            Assert.Equal(new double?[] { 20 }, averages.Where(x => x.Value != null).Select(x => x.Value));
            // Zip pairs each point with the next one, and Distinct().Single() checks that every
            // gap is one second.
            Assert.Equal(1, averages.Zip(averages.Skip(1), (a, b) => (b.Date - a.Date).TotalSeconds).Distinct().Single());
        }

        [Fact]
        public void DateFilterAndCountPickTheSamples()
        {
            var instance = _fixture.NewInstance();
            // Five samples one minute apart, starting ten minutes ago, each valued by its index 0
            // to 4.
            var start = DateTime.UtcNow.AddMinutes(-10);
            _soap.SendMetricData(Enumerable.Range(0, 5).Select(i => ManagementServiceFixture.Sample(instance.InstanceId, MetricDataTypeContract.Cpu, start.AddMinutes(i), i)).ToList());
            var filter = Filter(instance.InstanceId, MetricDataTypeContract.Cpu, MetricDataFilterItemDataModeContract.All, 3);
            // With Last set and count 3, the three newest samples come back oldest first; no
            // sorting is done here.
            Assert.Equal(new double?[] { 2, 3, 4 }, Data(filter).Cast<NumericMetricDataContract>().Select(x => x.Value));
            Assert.Equal(new double?[] { 4 }, Data(Filter(instance.InstanceId, MetricDataTypeContract.Cpu, MetricDataFilterItemDataModeContract.All, 1)).Cast<NumericMetricDataContract>().Select(x => x.Value));
            // Without Last, the count still limits the result to three; which three is not
            // checked.
            filter.Last = false;
            Assert.Equal(3, Data(filter).Count);
            // With count null and a range from minute 1 to minute 3, values 1 and 2 come back, so
            // the sample exactly at DateTo is not returned.
            filter.Count = null;
            filter.DateFrom = start.AddMinutes(1);
            filter.DateTo = start.AddMinutes(3);
            Assert.Equal(new double?[] { 1, 2 }, Data(filter).Cast<NumericMetricDataContract>().Select(x => x.Value).OrderBy(x => x));
            // Averaging over the two-minute range gives one point per second, 2 × 60 = 120. Only
            // the seconds holding the samples at minutes 1 and 2 have values.
            filter.Filters[0].DataMode = MetricDataFilterItemDataModeContract.Average;
            var averages = Data(filter).Cast<NumericMetricDataContract>().ToList();
            Assert.Equal(120, averages.Count);
            Assert.Equal(new double?[] { 1, 2 }, averages.Where(x => x.Value != null).Select(x => x.Value));
        }

        [Fact]
        public void StatusChangesQueueCommandsWithinTheGuards()
        {
            var instance = _fixture.NewInstance();
            // In the instance call, ServiceId carries the instance id. The instance is already
            // Running, so Start returns true but queues nothing.
            var operation = new ServiceInstanceStatusChangeOperationDataContract { ServiceId = instance.InstanceId, Operation = ServiceStatusOperationTypeDataContract.Start };
            Assert.True(ManagementServiceClient.ChangeServiceInstanceStatus(operation));
            Assert.Empty(_soap.GetCommands(new List<ServiceInstanceContract> { instance }));

            operation.Operation = ServiceStatusOperationTypeDataContract.Stop;
            // Stopping twice leaves a single Stop command; the second call, on an already stopped
            // instance, adds none.
            ManagementServiceClient.ChangeServiceInstanceStatus(operation);
            ManagementServiceClient.ChangeServiceInstanceStatus(operation);
            Assert.Equal(ServiceStatusTypeDataContract.Stopped, ManagementServiceClient.GetServiceInstance(instance.InstanceId).Status);
            var command = (ChangeStateCommandDataContract)_soap.GetCommands(new List<ServiceInstanceContract> { instance }).Single();
            Assert.Equal(ServiceStatusOperationTypeDataContract.Stop, command.OperationType);
            // Removing the polled command empties the queue for the instance.
            _soap.RemoveCommands(new List<CommandDataContract> { command });
            Assert.Empty(_soap.GetCommands(new List<ServiceInstanceContract> { instance }));

            // The unknown id in the same batch is expected not to prevent the real instance from
            // being set back to Running before the service-wide Restart.
            _soap.ReportServiceInstanceStatus(new List<ServiceInstanceStatusContract>
            {
                new ServiceInstanceStatusContract { InstanceId = int.MaxValue, Status = ServiceStatusTypeDataContract.Running },
                new ServiceInstanceStatusContract { InstanceId = instance.InstanceId, Status = ServiceStatusTypeDataContract.Running }
            });
            // A Restart for the whole service reaches this instance: it shows Restarting and has
            // exactly one Restart command.
            ManagementServiceClient.ChangeServiceStatus(new ServiceInstanceStatusChangeOperationDataContract { ServiceId = instance.ServiceId, Operation = ServiceStatusOperationTypeDataContract.Restart });
            Assert.Equal(ServiceStatusTypeDataContract.Restarting, ManagementServiceClient.GetServiceInstance(instance.InstanceId).Status);
            Assert.Equal(ServiceStatusOperationTypeDataContract.Restart, ((ChangeStateCommandDataContract)_soap.GetCommands(new List<ServiceInstanceContract> { instance }).Single()).OperationType);
        }

        [Fact]
        public void ChangedConfigurationQueuesACommandAndAnUnchangedOneDoesNot()
        {
            var instance = _fixture.NewInstance();
            var instances = new List<ServiceInstanceContract> { instance };
            // Service-level configuration with two items of different types.
            var configuration = new ServiceConfigurationContract
            {
                ServiceId = instance.ServiceId,
                ConfigurationItems = new List<ConfigurationItemContract> { new IntegerConfigurationItemContract { Name = "threads", Value = 4 }, new DateConfigurationItemContract { Name = "since", Value = new DateTime(2020, 1, 2) } }
            };
            // The first save differs from what is stored, so it returns true and queues one
            // ConfigurationChangedCommandDataContract for the instance.
            Assert.True(ManagementServiceClient.ChangeServiceConfiguration(configuration));
            Assert.IsType<ConfigurationChangedCommandDataContract>(_soap.GetCommands(instances).Single());
            _soap.RemoveCommands(_soap.GetCommands(instances));
            // Saving the same items again queues no command, and the stored integer still reads
            // back as 4.
            ManagementServiceClient.ChangeServiceConfiguration(configuration);
            Assert.Empty(_soap.GetCommands(instances));
            Assert.Equal(4, ManagementServiceClient.GetServiceConfiguration(instance.ServiceId).ConfigurationItems.OfType<IntegerConfigurationItemContract>().Single().Value);

            // Saving instance-level items queues a command of its own, so one command is pending
            // again after the queue was emptied above.
            ManagementServiceClient.ChangeServiceInstanceConfiguration(new ServiceInstanceConfigurationSaveContract
            {
                ServiceInstanceId = instance.InstanceId,
                ServiceInstanceConfigurationItems = new List<ConfigurationItemContract> { new TextConfigurationItemContract { Name = "mode", Value = "fast" }, new FloatConfigurationItemContract { Name = "ratio", Value = 0.5 } }
            });
            Assert.Single(_soap.GetCommands(instances));
            // The instance view carries its own items and, separately, the two service items.
            var instanceConfiguration = _soap.GetServiceInstanceConfiguration(instance.InstanceId);
            Assert.Equal("fast", instanceConfiguration.ServiceInstanceConfigurationItems.OfType<TextConfigurationItemContract>().Single().Value);
            Assert.Equal(2, instanceConfiguration.ServiceConfigurationItems.Count);
            Assert.Equal(2, _soap.GetServiceConfiguration(instance.ServiceId).ConfigurationItems.Count);
            // For an unknown service, the read gives null and a save returns false.
            Assert.Null(_soap.GetServiceConfiguration(int.MaxValue));
            Assert.False(ManagementServiceClient.ChangeServiceConfiguration(new ServiceConfigurationContract { ServiceId = int.MaxValue, ConfigurationItems = new List<ConfigurationItemContract>() }));
        }

        [Fact]
        public void MarkedIntervalsAreListedRemovedAndQueueATree()
        {
            var instance = _fixture.NewInstance();
            // Three five-minute Warning intervals at minutes 0, 10 and 20 of a 30-minute window
            // that starts an hour ago.
            var start = DateTime.UtcNow.AddHours(-1);
            ManagementServiceClient.MarkIntervals(new MarkIntervalsContract
            {
                ServiceInstanceId = instance.InstanceId,
                Start = start,
                End = start.AddMinutes(30),
                Intervals = Enumerable.Range(0, 3).Select(i => new IntervalContract { Start = start.AddMinutes(i * 10), End = start.AddMinutes(i * 10 + 5), Label = ResultClassContract.Warning }).ToList()
            });
            var intervals = ManagementServiceClient.GetIntervals(new IntervalFilterContract { Id = instance.InstanceId, Count = 100 });
            Assert.Equal(new[] { "Warning", "Warning", "Warning" }, intervals.Select(x => x.LabelName));
            // From minute 5 on, only two intervals are listed; the first one, which ends exactly
            // at minute 5, is left out.
            Assert.Equal(2, ManagementServiceClient.GetIntervals(new IntervalFilterContract { Id = instance.InstanceId, DateFrom = start.AddMinutes(5), Count = 100 }).Count);
            // Removing an interval by its listed id leaves two.
            ManagementServiceClient.RemoveInterval(intervals[0].Id);
            Assert.Equal(2, ManagementServiceClient.GetIntervals(new IntervalFilterContract { Id = instance.InstanceId, Count = 100 }).Count);

            // A tree configuration for Cpu and the day of week with ID3Learning. Saving it and
            // asking for a tree both return true.
            Assert.True(ManagementServiceClient.SaveTreeConfiguration(new TreeConfigurationContract
            {
                ServiceInstance = instance,
                MetricTypes = new List<TreeConfigurationMetricDataTypeContract> { TreeConfigurationMetricDataTypeContract.Cpu },
                ComputedMetrics = new List<ComputedMetricDataTypeContract> { ComputedMetricDataTypeContract.DayOfWeek },
                Algorithm = TreeAlgorithmContract.ID3Learning
            }));
            Assert.True(ManagementServiceClient.SendMessageToClient(new CreateTreeContract { ServiceInstanceId = instance.InstanceId }));
            // Reads the decisionTrees queue directly from ActiveMQ, at the address given in the
            // app settings.
            using (var consumer = new QueueRegistrator(System.Configuration.ConfigurationManager.AppSettings["activeMqAddress"]))
            {
                var queue = consumer.CreateConsumer("decisionTrees");
                var ids = new List<string>();
                // Polls at most 50 times and sleeps 100 ms whenever the queue is empty, so it
                // waits about five seconds at most. It stops early once two messages carry this
                // instance's id; messages for other instances are kept but not counted.
                for (var i = 0; i < 50 && ids.Count(x => x == instance.InstanceId.ToString()) < 2; i++)
                {
                    var message = queue.ReceiveNoWait() as Apache.NMS.ITextMessage;
                    if (message == null) System.Threading.Thread.Sleep(100); else ids.Add(message.Text);
                }
                // one message when the third interval was marked, one asked for
                Assert.Equal(2, ids.Count(x => x == instance.InstanceId.ToString()));
            }
        }

        [Fact]
        public void DailyJobMovesOldSamplesToBlobsAndAQueryReachingBackRestoresThem()
        {
            var instance = _fixture.NewInstance();
            // The samples start seven months back, and the test expects the job to move all three
            // of them.
            var old = DateTime.UtcNow.AddMonths(-7);
            // three months in a row: the middle one lies wholly inside the range asked below
            _soap.SendMetricData(Enumerable.Range(0, 3).Select(i => ManagementServiceFixture.Sample(instance.InstanceId, MetricDataTypeContract.Cpu, old.AddMonths(i), 40 + i)).ToList());
            var now = DateTimeOffset.UtcNow;
            // Builds the Quartz bundle that a scheduler hands to a job factory, holding the move
            // job's detail and a simple trigger firing now, so the factory creates the job as it
            // would at run time. Execute gets no context, and Wait blocks until the job's task
            // ends.
            var bundle = new TriggerFiredBundle(JobBuilder.Create<MoveMeasuredDataToBlobJob>().Build(), new SimpleTriggerImpl("test"), null, false, now, now, null, null);
            new CastleJobFactory().NewJob(bundle, null).Execute(null).Wait();

            // Queries here go through ServiceManager from the container rather than through the
            // client.
            var serviceManager = Container.Instance.Resolve<ServiceManager>();
            var filter = Filter(instance.InstanceId, MetricDataTypeContract.Cpu, MetricDataFilterItemDataModeContract.All, null);
            // Without dates and without a count, nothing is returned for the instance any more.
            Assert.Empty(serviceManager.GetMetricSamples(filter).Single().MetricDataContracts);
            // A range from a day before the first sample to a day after the last one reaches back
            // over the moved months and brings all three values back.
            filter.DateFrom = old.AddDays(-1);
            filter.DateTo = old.AddMonths(2).AddDays(1);
            Assert.Equal(new double?[] { 40, 41, 42 }, serviceManager.GetMetricSamples(filter).Single().MetricDataContracts.Cast<NumericMetricDataContract>().Select(x => x.Value).OrderBy(x => x));
        }
    }
}
