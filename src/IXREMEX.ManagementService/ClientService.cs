/*
 * Implements IClientService by forwarding every operation to one of two managers taken from the
 * shared container and returning their results. Service, instance, metric, hardware and
 * configuration calls, plus MarkIntervals, go to ServiceManager. Decision trees, interval queries
 * and removal, notifications and client messages go to AlarmServiceManager. The class keeps no
 * state beyond those two references, which each instance resolves once in its constructor.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ManagementService.Contracts.Services;
using IXREMEX.ManagementService.Core;
using IXREMEX.ManagementService.Core.DataManagers.Alarms;

namespace IXREMEX.ManagementService
{
    /// <summary>
    /// AddressFilterMode.Any makes WCF accept a message even when its To header differs from the
    /// endpoint's listen address.
    /// </summary>
    [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any)]
    class ClientService : IClientService
    {
        private readonly ServiceManager _serviceManager;
        private readonly AlarmServiceManager _alarmManager;

        /// <summary>
        /// Touching Container.Instance here builds the container and configures AutoMapper on first
        /// use, so the first instance constructed bears that cost.
        /// </summary>
        public ClientService()
        {
            _serviceManager = Container.Instance.Resolve<ServiceManager>();
            _alarmManager = Container.Instance.Resolve<AlarmServiceManager>();
        }

        public List<ServiceContract> GetServices()
        {
            return _serviceManager.GetServices();
        }

        public ServiceContract GetService(Int32 serviceId)
        {
            return _serviceManager.GetService(serviceId);
        }

        /// <summary>
        /// The manager's outcome isn't passed back: this yields true whenever ChangeServiceStatus
        /// doesn't throw, so errors reach the caller only as exceptions.
        /// </summary>
        public Boolean ChangeServiceStatus(ServiceStatusChangeOperationDataContract statusChange)
        {
            _serviceManager.ChangeServiceStatus(statusChange);
            return true;
        }

        public List<MeasuredMetricDataContract> GetServiceMetrics(Int32 serviceId)
        {
            return _serviceManager.GetServiceMetrics(serviceId);
        }

        public ServiceInstanceContract GetServiceInstance(Int32 serviceInstanceId)
        {
            return _serviceManager.GetServiceInstance(serviceInstanceId);
        }

        public List<ServiceInstanceContract> GetServiceInstances(Int32 serviceId)
        {
            return _serviceManager.GetServiceInstances(serviceId);
        }

        /// <summary>
        /// Unlike ChangeServiceStatus, the manager's own Boolean result is passed through.
        /// </summary>
        public Boolean ChangeServiceInstanceStatus(ServiceInstanceStatusChangeOperationDataContract statusChange)
        {
            return _serviceManager.ChangeServiceInstanceStatus(statusChange);
        }

        public List<MeasuredMetricDataContract> GetServiceInstanceMetrics(Int32 serviceInstanceId)
        {
            return _serviceManager.GetServiceInstanceMetrics(serviceInstanceId);
        }

        public List<GroupedMetricDataSamplesContract> GetMetricSamples(MetricDataFilterContract metricDataFilter)
        {
            return _serviceManager.GetMetricSamples(metricDataFilter);
        }

        public HardwareConfigurationContract GetHardwareConfiguration(Int32 serviceInstanceId)
        {
            return _serviceManager.GetHardwareConfiguration(serviceInstanceId);
        }

        public ServiceContract CreateService(ServiceContract service)
        {
            return _serviceManager.CreateService(service);
        }

        public ServiceConfigurationContract GetServiceConfiguration(Int32 serviceId)
        {
            return _serviceManager.GetServiceConfiguration(serviceId);
        }

        /// <summary>
        /// Send maps to the manager's ChangeServiceConfiguration, and its Boolean result is
        /// returned as is.
        /// </summary>
        public Boolean SendServiceConfiguration(ServiceConfigurationContract serviceConfiguration)
        {
            return _serviceManager.ChangeServiceConfiguration(serviceConfiguration);
        }

        public ServiceInstanceConfigurationContract GetServiceInstanceConfiguration(Int32 serviceInstanceId)
        {
            return _serviceManager.GetServiceInstanceConfiguration(serviceInstanceId);
        }

        /// <summary>
        /// Trees belong to the alarm manager, not ServiceManager.
        /// </summary>
        public DecisionNodeEntity GetTree(Int32 serviceInstanceId)
        {
            return _alarmManager.GetTree(serviceInstanceId);
        }

        /// <summary>
        /// Saving takes ServiceInstanceConfigurationSaveContract, a different type from the one
        /// GetServiceInstanceConfiguration returns.
        /// </summary>
        public Boolean SendServiceInstanceConfiguration(ServiceInstanceConfigurationSaveContract serviceInstanceConfiguration)
        {
            return _serviceManager.ChangeServiceInstanceConfiguration(serviceInstanceConfiguration);
        }

        /// <summary>
        /// Marking intervals goes through ServiceManager even though reading and removing intervals
        /// go through the alarm manager.
        /// </summary>
        public Boolean MarkIntervals(MarkIntervalsContract markIntervals)
        {
            return _serviceManager.MarkIntervals(markIntervals);
        }

        public Boolean SendTreeConfiguration(TreeConfigurationContract treeConfiguration)
        {
            return _alarmManager.ChangeTreeConfiguration(treeConfiguration);
        }

        public List<IntervalContract> GetIntervals(IntervalFilterContract intervalFilterContract)
        {
            return _alarmManager.GetIntervals(intervalFilterContract);
        }

        public Boolean SendMessageToClient(CreateTreeContract createTreeContract)
        {
            return _alarmManager.SendMessageToClient(createTreeContract);
        }

        public LatestNotificationsContract GetLatestNotifications(Int32 serviceInstanceId)
        {
            return _alarmManager.GetLatestNotifications(serviceInstanceId);
        }

        /// <summary>
        /// The id is passed straight through, so the result for an unknown id depends on
        /// AlarmServiceManager.RemoveInterval.
        /// </summary>
        public Boolean RemoveInterval(Int32 id)
        {
            return _alarmManager.RemoveInterval(id);
        }
    }
}
