/*
 * Connects stored decision trees to live monitoring and to a SignalR notification hub. Incoming
 * metric samples go through DecideSamples: the newest serialized tree for the service instance is
 * deserialized, the samples are turned into tree input, and the decided class is compared with the
 * stored service state. Only a change of state updates that state, pushes a label change to the
 * hub and saves an unshown notification. GetLatestNotifications later pushes the earliest unshown
 * notification per class and marks all of them shown. Saving labelled intervals can queue a
 * tree-build request once enough intervals exist, and tree configurations and trees are mapped to
 * and from contracts.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Accord.Statistics.Filters;
using AutoMapper;
using Microsoft.AspNet.SignalR.Client;
using NHibernate.Util;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Core.DataManagers.Model.Alarm;
using IXREMEX.ManagementService.Core.QueueManagers;
using IXREMEX.ManagementService.Core.TreeManagers;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Repositories;

namespace IXREMEX.ManagementService.Core.DataManagers.Alarms
{
    public class AlarmServiceManager
    {
        private readonly BackupMetricsDataManager _backupMetricsDataManager;
        private readonly QueueManager _queueManager;
        private readonly ServiceRepository _serviceRepository;
        private readonly TreeInputManager _treeInputManager;
        /// <summary>
        /// Read from appSettings once, when the instance is constructed, and used for every hub
        /// connection this class opens.
        /// </summary>
        private readonly string _hubAddress = ConfigurationManager.AppSettings["hubAddress"];
        /// <summary>
        /// Convert.ToInt32 returns 0 for a null string, so if the setting is absent every
        /// SaveIntervals call reaches the tree-build request.
        /// </summary>
        private readonly int _numberOfIntervalsToCreateTree = Convert.ToInt32(ConfigurationManager.AppSettings["numberOfIntervalsToCreateTree"]);

        public AlarmServiceManager(BackupMetricsDataManager backupMetricsDataManager, ServiceRepository serviceRepository, TreeInputManager treeInputManager,
            QueueManager queueManager)
        {
            _serviceRepository = serviceRepository;
            _treeInputManager = treeInputManager;
            _queueManager = queueManager;
            _backupMetricsDataManager = backupMetricsDataManager;
        }

        /// <summary>
        /// Each call opens a new hub connection, blocks until it has started and the invocation
        /// finishes, then disposes it. A failure in either step surfaces as an AggregateException
        /// from Wait.
        /// </summary>
        private void SendToHub(String message, string type)
        {
            using (var hubConnection = new HubConnection(_hubAddress))
            {
                var notificationHub = hubConnection.CreateHubProxy("NotificationService");
                hubConnection.Start().Wait();
                notificationHub.Invoke("Send", message, type).Wait();
            }
        }
        
        /// <summary>
        /// Unlike SendToHub, the hub method here takes the label type first and the message second.
        /// The connection is opened and closed per call in the same blocking way.
        /// </summary>
        private void ChangeLabel(String type, String message)
        {
            using (var hubConnection = new HubConnection(_hubAddress))
            {
                var notificationHub = hubConnection.CreateHubProxy("NotificationService");
                hubConnection.Start().Wait();
                notificationHub.Invoke("ChangeLabel", type, message).Wait();
            }
        }
        
        /// <summary>
        /// Sends message to the data analytics notifying to create new tree
        /// </summary>
        public bool SendMessageToClient(CreateTreeContract createTreeContract)
        {
            // The total counts intervals across every batch returned for the instance, not the
            // number of batches, so one batch holding three intervals gives 3.
            var count = _serviceRepository.GetAllIntervalBatches(createTreeContract.ServiceInstanceId, true).Sum(ib => ib.Intervals.Count);
            if (count == 0)
            {
                 SendToHub("Not enough tagged metric values to create a tree. Try to tag some first...", NotificationType.Danger);
                return false;
            }

            // The tree itself is not built here. The request is only handed to the queue manager,
            // and the method returns true once it is queued.
            _queueManager.MessageToClient(createTreeContract.ServiceInstanceId);
            return true;
        }

        private void SendNotificationsToHub(IList<EvaluatedSampleNotification> notifications)
        {
            //Aggregate messages by label - only the earliest unshown message is shown for each label type
            var messages =
                notifications.GroupBy(x => x.ResultClass,
                    (key, g) =>
                        g.OrderBy(e => e.Date).Where(e => !e.Shown && e.ResultClass != "Ok").FirstOrNull());
            foreach (EvaluatedSampleNotification notification in messages)
            {
                if (notification != null)
                {
                    //No notification if the result is OK
                    SendToHub("Service instance " + notification.ServiceInstance.Id + " was in state " + notification.ResultClass, NotificationType.Warning);
                }
            }
            
            //Mark all messages as shown
            foreach (var notification in notifications)
            {
                notification.Shown = true;
                _serviceRepository.SaveOrUpdate(notification);
            }
        }
        
        public LatestNotificationsContract GetLatestNotifications(int serviceInstanceId)
        {
            // At most 100 of the latest notifications are fetched.
            var notifications = _serviceRepository.GetLatestNotifications(serviceInstanceId, 100);

            // This must run before the contract is built, because it sets Shown and saves each
            // notification. Calling this method therefore changes state as well as reading it.
            SendNotificationsToHub(notifications);

            return new LatestNotificationsContract()
            {
                ServiceInstanceId = serviceInstanceId,
                Notifications = notifications.Select(notification => new SampleNotificationContract()
                {
                    Date = notification.Date.ToLocalTime(),
                    ResultClass = notification.ResultClass,
                    ServiceInstanceId = notification.ServiceInstance.Id,
                    LabelType = GetResultClassDescription((ResultClassContract)Enum.Parse(typeof(ResultClassContract), notification.ResultClass)),
                }).ToList()
            };
        }
        
        private String GetResultClassDescription(ResultClassContract resultClass)
        {
            // Reflects on the enum member of that name and takes its first DescriptionAttribute.
            // The [0] index throws if the member has no such attribute, so every
            // ResultClassContract value needs one.
            var attribute =  (DescriptionAttribute)typeof(ResultClassContract).GetMember(resultClass.ToString())[0].GetCustomAttributes(typeof(DescriptionAttribute), false)[0];
            return attribute.WarningLevel;
        }

        public void DecideSamples(int serviceInstanceId, List<MetricDataSample> measuredData)
        {
            // With no stored tree for the instance, incoming samples are dropped without
            // evaluation.
            var treeData = DeserializeTree(serviceInstanceId);
            if (treeData == null)
            {
                return;
            }

            var tree = treeData.Data;
            var codebook = treeData.Codification;

            // The input is shaped by the metric and computed-metric value types of the tree's own
            // configuration, so samples are evaluated against the features the tree was trained
            // on.
            var treeInput = _treeInputManager.PrepareEvaluateTreeData(measuredData,
                treeData.TreeConfiguration.MetricTypes.Select(x => x.ValueType).ToList(),
                treeData.TreeConfiguration.ComputedMetrics.Select(x => x.ValueType).ToList());

            // Log samples are pushed to the hub before the decision, even when no state change
            // follows.
            SendLogsToHub(serviceInstanceId, treeInput.LogSamples);

            //Compute the answer for one sample
            var answer = tree.Decide(treeInput.Input);

            //Extract the human readable label for the decision
            var evaluatedResultClass = codebook.Translate("ResultClass", answer);

            //Compare the current service instance state with the evaluated final state. 
            if (!ChangeServiceInstanceState(serviceInstanceId, evaluatedResultClass))
            {
                return;
            }

            //Save evaluated notification to the DB
            var notification =
                new EvaluatedSampleNotification()
                {
                    Date = treeInput.Date,
                    ResultClass = evaluatedResultClass,
                    ServiceInstance = _serviceRepository.GetServiceInstance(serviceInstanceId),
                    Shown = false
                };
            _serviceRepository.SaveOrUpdate(notification);
        }

        /// <summary>
        /// Change the logical service state according to the sample evaluation
        /// </summary>
        /// <param name="serviceInstanceId"></param>
        /// <param name="evaluatedResultClass"></param>
        /// <returns>true if the service stats was changed, false otherwise</returns>
        private bool ChangeServiceInstanceState(int serviceInstanceId, string evaluatedResultClass)
        {
            var serviceInstanceEntity = _serviceRepository.GetServiceInstance(serviceInstanceId);

            //Compare the current service instance state with the evaluated final state
            if (evaluatedResultClass.Equals(serviceInstanceEntity.ServiceState.ToString()))
            {
                return false;
            }

            //Change the service state
            var result = (ResultClassContract)Enum.Parse(typeof(ResultClassContract), evaluatedResultClass);
            serviceInstanceEntity.ServiceState = (MetricDataSampleResultClass)Enum.Parse(typeof(MetricDataSampleResultClass), evaluatedResultClass);
            
            //Update the service instance state            
            _serviceRepository.SaveOrUpdate(serviceInstanceEntity);
            // The hub label change is sent only after the new state is saved.
            ChangeLabel(GetResultClassDescription(result), evaluatedResultClass);
            return true;
        }

        private void SendLogsToHub(int serviceInstanceId, List<LogMetricDataSample> logs)
        {
            if (logs == null)
            {
                return;
            }
            
            // Each log sample costs its own hub connection through SendToHub.
            foreach (var logSample in logs)
            {
                SendToHub("There were some LOG data with level " + logSample.LogLevelType + " in service instance " +
                           serviceInstanceId + " with message: " + logSample.Message, NotificationType.Danger);
            }
        }

        /// <summary>
        /// Rebuilds the newest stored tree for the instance from three separate binary blobs: the
        /// tree, its codebook and its decision variables. Returns null when no tree exists, and
        /// both DecideSamples and GetTree rely on that.
        /// </summary>
        private DecisionTreeDataDto DeserializeTree(int serviceInstanceId)
        {
            var lastDecisionTreeData = _serviceRepository.GetLastTree(serviceInstanceId);

            if (lastDecisionTreeData == null)
            {
                return null;
            }

            var treeData = new DecisionTreeDataDto { Id = lastDecisionTreeData.Id };

            var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            //Deserialize tree data
            using (var memoryStream = new MemoryStream(lastDecisionTreeData.Data))
            {
                treeData.Data = (Accord.MachineLearning.DecisionTrees.DecisionTree)binaryFormatter.Deserialize(memoryStream);
            }

            //Deserialize codebook data
            using (var memoryStream = new MemoryStream(lastDecisionTreeData.Codification))
            {
                // The codebook translates the tree's integer outputs back into ResultClass labels.
                treeData.Codification = (Codification)binaryFormatter.Deserialize(memoryStream);
            }

            //Deserialize metrics
            using (var memoryStream = new MemoryStream(lastDecisionTreeData.Metrics))
            {
                // The decision variables are kept so that MapTree can name the attribute each node
                // tests by index.
                treeData.Metrics = (Accord.MachineLearning.DecisionTrees.DecisionVariable[])binaryFormatter.Deserialize(memoryStream);
            }

            // The configuration is loaded again by id rather than taken from the tree record.
            treeData.TreeConfiguration = _serviceRepository.GetTreeConfiguration(lastDecisionTreeData.TreeConfiguration.Id);

            return treeData;
        }

        public void SaveIntervals(MarkIntervalsContract contract)
        {
            //Save new interval
            var intervalBatch = new IntervalBatch
            {
                StartDate = contract.Start,
                EndDate = contract.End,
                CreateDate = DateTime.Now,
                ServiceInstance = _serviceRepository.GetServiceInstance(contract.ServiceInstanceId),
            };

            intervalBatch.Intervals = new List<Interval>();
            // A contract without intervals still saves an empty batch that spans the contract's
            // start and end.
            if (contract.Intervals != null)
            {
                foreach (var intervalContract in contract.Intervals)
                {
                    var interval = new Interval
                    {
                        IntervalBatch = intervalBatch,
                        EndDate = intervalContract.End,
                        StartDate = intervalContract.Start,
                        ResultClass = (MetricDataSampleResultClass)Enum.Parse(typeof(MetricDataSampleResultClass), intervalContract.Label.ToString()),

                    };
                    intervalBatch.Intervals.Add(interval);
                }
            }

            _serviceRepository.SaveOrUpdate(intervalBatch);
            // The flush writes the new batch before the count query below, so its intervals are
            // counted.
            _serviceRepository.Flush();

            //Create message queue to notify the client about the new intervals
            var count = _serviceRepository.GetAllIntervalBatches(contract.ServiceInstanceId, true).Sum(ib => ib.Intervals.Count);

            // Example: with a threshold of 10, 8 existing intervals plus a new batch of 3 give 11,
            // and a build request is queued. If the count is still below 10, nothing is sent.
            if (count >= _numberOfIntervalsToCreateTree) //Dont start creating tree until there is enough marked samples
            {
                var createTree = new CreateTreeContract
                {
                    ServiceInstanceId = contract.ServiceInstanceId,
                };
                SendMessageToClient(createTree);

            }
        }

        /// <summary>
        /// Loads the interval by id and deletes it, returning true whenever neither call throws.
        /// </summary>
        public bool RemoveInterval(int id)
        {
            _serviceRepository.Delete(_serviceRepository.Load<Interval>(id));
            return true;
        }


        public List<IntervalContract> GetIntervals(IntervalFilterContract intervalFilter)
        {
            // When a start date is given, metrics for that range are first restored from blob
            // backup. DateTo is passed through even if it is null.
            if (intervalFilter.DateFrom != null)
            {
                _backupMetricsDataManager.RestoreOldMetricsDataFromBlob((DateTime)intervalFilter.DateFrom, intervalFilter.DateTo);
            }

            return _serviceRepository.GetAllIntervals(intervalFilter.Id, null, intervalFilter.DateFrom, intervalFilter.DateTo, intervalFilter.Count, intervalFilter.Last).Select(
                interval => new IntervalContract
                {
                    Start = interval.StartDate,
                    End = interval.EndDate,
                    Label = (ResultClassContract)Enum.Parse(typeof(ResultClassContract), interval.ResultClass.ToString()),
                    LabelName = interval.ResultClass.ToString(),
                    Id = interval.Id
                }).ToList();
        }

        /// <summary>
        /// Returns the root node of the mapped tree, with the tree id and its configuration
        /// attached only to that root. Returns null when the instance has no stored tree.
        /// </summary>
        public DecisionNodeEntity GetTree(int serviceInstanceId)
        {
            var treeData = DeserializeTree(serviceInstanceId);
            if (treeData == null)
            {
                return null;
            }

            var tree = treeData.Data;
            var codebook = treeData.Codification;
            
            var entity = MapTree(tree.Root, treeData.Metrics, codebook);
            entity.Tree = new DecisionTreeEntity() {Id = treeData.Id, Configuration = MapTreeConfiguration(treeData.TreeConfiguration)};
            return entity;
        }

        /// <summary>
        /// Recursively copies an Accord decision node and its subtree into entities. Each child
        /// records the attribute its parent branches on.
        /// </summary>
        private DecisionNodeEntity MapTree(Accord.MachineLearning.DecisionTrees.DecisionNode node, Accord.MachineLearning.DecisionTrees.DecisionVariable[] metrics, Codification codebook)
        {
            if (node == null)
            {
                return null;
            }

            var entity = new DecisionNodeEntity
            {
                Comparison = (ComparisonKindEntity)node.Comparison,
                ComparisonName = node.Comparison.ToString(),
                Output = node.Output,
                OutputName = node.Output == null ? null : codebook.Translate("ResultClass", (int)node.Output),
                Value = node.Value,
            };

            // The root has no parent, so it gets no attribute index or value type. For other nodes
            // the index taken from the parent's branches selects the metric name from the
            // deserialized variables.
            if (node.Parent != null)
            {
                entity.AttributeIndex = node.Parent.Branches.AttributeIndex;
                entity.ValueType = metrics[entity.AttributeIndex].Name;
            }

            foreach (var branch in node.Branches)
            {
                var resultNode = MapTree(branch, metrics, codebook);
                // Parent links are set after the recursive call returns, so each child entity
                // points to the entity built for its parent.
                resultNode.Parent = entity;
                entity.Branches.Add(resultNode);
            }

            return entity;
        }

        public bool ChangeTreeConfiguration(TreeConfigurationContract contract)
        {
            // Every call saves a new DecisionTreeConfiguration rather than editing an existing
            // one.
            var serviceInstance = _serviceRepository.GetServiceInstance(contract.ServiceInstance.InstanceId);

            List<MetricType> metricTypes = null;
            if (contract.MetricTypes != null)
            {
                var serviceMetricTypes = _serviceRepository.GetServiceMetrics(serviceInstance.Service.Id);
                // Pairs each requested metric type with every metric of the service and keeps the
                // service metrics whose ValueType equals the request parsed by name. This is in
                // effect a join by name: a request with no matching metric contributes nothing,
                // and an unknown name makes Enum.Parse throw.
                metricTypes = contract.MetricTypes.SelectMany((metricType) => serviceMetricTypes,
                    (metricType, type) => new {metricType, type}).Where(e =>
                {
                    var contractValue = e.type.ValueType;
                    return contractValue.Equals((MetricValueType) Enum.Parse(typeof (MetricValueType), e.metricType.ToString()));
                }).Select(e => e.type).ToList();
            }

            // When the contract omits either list, the stored configuration keeps null for it
            // rather than an empty list.
            List<ComputedMetric> computedMetricTypes = null;
            if (contract.ComputedMetrics != null)
            {
                var serviceComputedMetricTypes = _serviceRepository.GetComputedMetrics();
                // Computed metrics are matched in the same way as metric types, but against all
                // computed metrics rather than those of the service.
                computedMetricTypes = contract.ComputedMetrics.SelectMany((metricType) => serviceComputedMetricTypes,
                    (metricType, type) => new { metricType, type }).Where(e =>
                    {
                        var contractValue = e.type.ValueType;
                        return contractValue.Equals((ComputedMetricValueType)Enum.Parse(typeof(ComputedMetricValueType), e.metricType.ToString()));
                    }).Select(e => e.type).ToList();
            }

            var configuration = new DecisionTreeConfiguration
            {
                ServiceInstance = serviceInstance,
                MetricTypes = metricTypes,
                ComputedMetrics = computedMetricTypes,
                Algorithm = Mapper.Map<CreateTreeAlgorithm>(contract.Algorithm),
                OnlyNewIntervals = contract.OnlyNewIntervals
            };

            _serviceRepository.SaveOrUpdate(configuration);
            // Flushing writes the configuration immediately rather than leaving it to a later
            // session flush.
            _serviceRepository.Flush();
            return true;
        }

        /// <summary>
        /// Converts the stored value types back to contract enums by name, so the entity and
        /// contract enums must share member names.
        /// </summary>
        private TreeConfigurationContract MapTreeConfiguration(DecisionTreeConfiguration config)
        {
            var metricTypes = config.MetricTypes.Select(
                item =>
                    (TreeConfigurationMetricDataTypeContract)
                        Enum.Parse(typeof (TreeConfigurationMetricDataTypeContract), item.ValueType.ToString())).ToList();

            var computedMetricTypes = config.ComputedMetrics.Select(
                item =>
                    (ComputedMetricDataTypeContract)
                        Enum.Parse(typeof(ComputedMetricDataTypeContract), item.ValueType.ToString())).ToList();

            return new TreeConfigurationContract
            {
                MetricTypes = metricTypes,
                ServiceInstance = Mapper.Map<ServiceInstanceContract>(_serviceRepository.GetServiceInstance(config.ServiceInstance.Id)),
                Algorithm = Mapper.Map<TreeAlgorithmContract>(config.Algorithm),
                ComputedMetrics = computedMetricTypes
            };
        }
    }
}
