/*
 * Decision-tree tests against the management service shared through the "management" collection
 * fixture. InstanceWithMarkedSamples sends labelled samples and saves an optional tree
 * configuration. TrainedInstance then builds a learning set and a tree with components resolved
 * from the machine-learning container. The tests read the stored tree, the instance state and
 * notifications back through ManagementServiceClient. One test drives the queued path through
 * DecisionTreeQueueManager, and one calls the private GetAlgorithm by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Accord.MachineLearning.DecisionTrees;
using IXREMEX.MachineLearning.Core.DecisionTreeManagers;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Repositories;
using IXREMEX.WebClient.Communication;
using Xunit;
using LearningContainer = IXREMEX.MachineLearning.Core.Container;

namespace IXREMEX.Tests
{
    [Collection("management")]
    public class MachineLearningTests : IClassFixture<WebSiteFixture>
    {
        private readonly ManagementServiceFixture _fixture;

        public MachineLearningTests(ManagementServiceFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// An instance with samples of every standard metric (Cpu to DiskReadWrite) every 10 s for five minutes: 10 when all is well,
        /// 90 within a marked Warning interval; configured, its tree takes Cpu and DayOfWeek, else the default configuration.
        /// </summary>
        private ServiceInstanceContract InstanceWithMarkedSamples(bool configured = true)
        {
            var instance = _fixture.NewInstance();
            var start = DateTime.UtcNow.AddHours(-1);
            // 30 time steps × 8 metric types gives 240 samples in one SOAP call. Steps 10 to 19
            // (100 s to 190 s) carry 90 and the rest carry 10.
            _fixture.Soap().SendMetricData(Enumerable.Range(0, 30).SelectMany(i => Enumerable.Range(0, 8)
                .Select(type => ManagementServiceFixture.Sample(instance.InstanceId, (MetricDataTypeContract)type, start.AddSeconds(i * 10), i >= 10 && i < 20 ? 90 : 10))).ToList());
            if (configured)
            {
                ManagementServiceClient.SaveTreeConfiguration(new TreeConfigurationContract
                {
                    ServiceInstance = instance,
                    MetricTypes = new[] { TreeConfigurationMetricDataTypeContract.Cpu },
                    ComputedMetrics = new[] { ComputedMetricDataTypeContract.DayOfWeek }
                });
            }
            // The marked window spans 0 to 300 s, with Warning from 100 to 200 s. Step 20, at 200
            // s, is therefore outside it, which leaves 10 Warning steps and 20 Ok steps.
            ManagementServiceClient.MarkIntervals(new MarkIntervalsContract
            {
                ServiceInstanceId = instance.InstanceId,
                Start = start,
                End = start.AddMinutes(5),
                Intervals = new[] { new IntervalContract { Start = start.AddSeconds(100), End = start.AddSeconds(200), Label = ResultClassContract.Warning } }.ToList()
            });
            return instance;
        }

        private ServiceInstanceContract TrainedInstance()
        {
            var instance = InstanceWithMarkedSamples();
            var samples = LearningContainer.Instance.Resolve<DecisionTreeInputProcessor>().CreateLearningSet(instance.InstanceId);
            // 30 is one learning row per time step.
            Assert.Equal(30, samples);
            LearningContainer.Instance.Resolve<DecisionTreeCreator>().CreateTree(instance.InstanceId, samples);
            return instance;
        }

        [Fact]
        public void MarkedSamplesTeachATreeThatTheManagementServiceDraws()
        {
            var instance = TrainedInstance();
            // the interval takes the sample at its start and leaves the one at its end
            var rated = LearningContainer.Instance.Resolve<ServiceRepository>().GetAllRatedMetricSamples(instance.InstanceId, MetricValueType.Cpu, null);
            Assert.Equal(10, rated.Count(x => x.ResultClass == MetricDataSampleResultClass.Warning && x.NumericValue == 90));
            Assert.Equal(20, rated.Count(x => x.ResultClass == MetricDataSampleResultClass.Ok && x.NumericValue == 10));

            var root = ManagementServiceClient.GetTree(instance.InstanceId);
            // The root must split on Cpu into exactly two branches, with a threshold between the
            // Ok value 10 and the Warning value 90.
            Assert.Equal(new[] { "GreaterThan", "LessThanOrEqual" }, root.Branches.Select(x => x.ComparisonName).OrderBy(x => x).ToArray());
            Assert.All(root.Branches, x => Assert.Equal("Cpu", x.ValueType));
            var high = root.Branches.Single(x => x.Comparison == ComparisonKindEntity.GreaterThan);
            Assert.InRange(high.Value.Value, 10, 90);
            Assert.Equal("Warning", high.OutputName);
            Assert.Equal("Ok", root.Branches.Single(x => x.Comparison == ComparisonKindEntity.LessThanOrEqual).OutputName);
            Assert.Equal(TreeAlgorithmContract.C45Learning, root.Tree.Configuration.Algorithm);
            // The tree served by the management service must be the last one stored in the
            // repository.
            Assert.Equal(LearningContainer.Instance.Resolve<ServiceRepository>().GetLastTree(instance.InstanceId).Id, root.Tree.Id);
        }

        [Fact]
        public void NewSamplesAreDecidedByTheTreeAndAStateChangeIsNotified()
        {
            var instance = TrainedInstance();
            var soap = _fixture.Soap();
            // 95 is above any threshold in the 10 to 90 range, so the instance must turn Warning.
            soap.SendMetricData(new[] { ManagementServiceFixture.Sample(instance.InstanceId, MetricDataTypeContract.Cpu, DateTime.UtcNow, 95) }.ToList());
            Assert.Equal(ResultClassContract.Warning, ManagementServiceClient.GetServiceInstance(instance.InstanceId).ServiceState);
            soap.SendMetricData(new[] { ManagementServiceFixture.Sample(instance.InstanceId, MetricDataTypeContract.Cpu, DateTime.UtcNow, 97) }.ToList());
            // 97 keeps Warning and 5 brings Ok back. The test expects exactly two notifications,
            // labelled Success and Warning.
            soap.SendMetricData(new[] { ManagementServiceFixture.Sample(instance.InstanceId, MetricDataTypeContract.Cpu, DateTime.UtcNow, 5) }.ToList());
            Assert.Equal(ResultClassContract.Ok, ManagementServiceClient.GetServiceInstance(instance.InstanceId).ServiceState);
            var notifications = ManagementServiceClient.GetLatestNotifications(instance.InstanceId).Notifications;
            Assert.Equal(new[] { "Ok", "Warning" }, notifications.Select(x => x.ResultClass).ToArray());
            Assert.Equal(new[] { "Success", "Warning" }, notifications.Select(x => x.LabelType).ToArray());
        }

        [Fact]
        public void TheCoreTakesTheQueuedInstanceAndStoresItsTreeAlsoWithoutASavedConfiguration()
        {
            var instance = InstanceWithMarkedSamples(configured: false);
            var queueManager = LearningContainer.Instance.Resolve<DecisionTreeQueueManager>();
            // Active is set before the receive loop starts. The finally block clears it and waits
            // up to 10 s for the returned task, so the loop does not outlive the test.
            queueManager.Active = true;
            var run = queueManager.ReceiveMessageFromServer();
            try
            {
                Assert.True(ManagementServiceClient.SendMessageToClient(new CreateTreeContract { ServiceInstanceId = instance.InstanceId }));
                // Polls up to 100 × 200 ms = 20 s for the queued tree to appear.
                for (var i = 0; i < 100 && ManagementServiceClient.GetTree(instance.InstanceId) == null; i++)
                {
                    Thread.Sleep(200);
                }
                Assert.Equal("Warning", ManagementServiceClient.GetTree(instance.InstanceId).Branches.Single(x => x.Comparison == ComparisonKindEntity.GreaterThan).OutputName);
            }
            finally
            {
                queueManager.Active = false;
                Assert.True(run.Wait(10000));
            }
        }

        [Theory]
        [InlineData(CreateTreeAlgorithm.C45, DecisionVariableKind.Discrete, CreateTreeAlgorithm.C45)]
        [InlineData(CreateTreeAlgorithm.ID3, DecisionVariableKind.Discrete, CreateTreeAlgorithm.ID3)]
        [InlineData(CreateTreeAlgorithm.ID3, DecisionVariableKind.Continuous, CreateTreeAlgorithm.C45)]
        public void ID3IsChosenOnlyWhenEveryVariableIsDiscrete(CreateTreeAlgorithm configured, DecisionVariableKind kind, CreateTreeAlgorithm expected)
        {
            // DayOfWeek is discrete with 7 symbols, and only Cpu's kind varies. For example, ID3
            // with a continuous Cpu must come back as C45.
            var variables = new List<DecisionVariable> { new DecisionVariable("DayOfWeek", 7), new DecisionVariable("Cpu", kind) };
            var getAlgorithm = typeof(DecisionTreeCreator).GetMethod("GetAlgorithm", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(expected, getAlgorithm.Invoke(LearningContainer.Instance.Resolve<DecisionTreeCreator>(), new object[] { variables, configured }));
        }
    }
}
