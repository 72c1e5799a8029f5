/*
 * Implements IManagementService by handing each call to a ServiceManager resolved once from the
 * shared container. The calls cover instance and report-service registration, hardware and metric
 * reporting, custom metric registration and lookup, command fetching and removal, status reports
 * and configuration reads. Several operations return nothing, so a caller learns of a failure only
 * through an exception from the manager.
 */
using System;
using System.Collections.Generic;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ManagementService.Contracts.Services;
using IXREMEX.ManagementService.Core;

namespace IXREMEX.ManagementService
{
    class ManagementService : IManagementService
    {
        private readonly ServiceManager _serviceManager;

        /// <summary>
        /// Resolving through Container.Instance builds the container on first use if no other
        /// service has done so yet.
        /// </summary>
        public ManagementService()
        {
            _serviceManager = Container.Instance.Resolve<ServiceManager>();
        }

        /// <summary>
        /// Calls the same manager method as ClientService.MarkIntervals but drops its Boolean
        /// result.
        /// </summary>
        public void MarkIntervals(MarkIntervalsContract markIntervalsContract)
        {
            _serviceManager.MarkIntervals(markIntervalsContract);
        }

        public ServiceInstanceContract RegisterServiceInstance(ServiceInstanceContract serviceInstanceContract)
        {
            return _serviceManager.RegisterServiceInstance(serviceInstanceContract);
        }

        public ReportServiceContract RegisterReportService()
        {
            return _serviceManager.RegisterReportService();
        }

        public void SendHardwareConfiguration(HardwareConfigurationContract hardwareConfigurationContract)
        {
            _serviceManager.SendHardwareConfiguration(hardwareConfigurationContract);
        }

        /// <summary>
        /// Metric data is saved through SaveMetricData, and one list can carry entries for several
        /// service instances.
        /// </summary>
        public void SendMetricData(List<ServiceInstanceMetricDataContract> metricData)
        {
            _serviceManager.SaveMetricData(metricData);
        }

        public void RegisterCustomMetrics(List<CustomMeasuredMetricDataContract> metrics)
        {
            _serviceManager.RegisterCustomMetrics(metrics);
        }

        public Boolean IsCustomMetricRegistered(String customMetricUniqueIndentifier)
        {
            return _serviceManager.IsCustomMetricRegistered(customMetricUniqueIndentifier);
        }

        public List<CommandDataContract> GetCommands(List<ServiceInstanceContract> serviceInstances)
        {
            return _serviceManager.GetCommands(serviceInstances);
        }

        /// <summary>
        /// Takes the same CommandDataContract type that GetCommands returns.
        /// </summary>
        public void RemoveCommands(List<CommandDataContract> commands)
        {
            _serviceManager.RemoveCommands(commands);
        }

        public void ReportServiceInstanceStatus(List<ServiceInstanceStatusContract> statuses)
        {
            _serviceManager.ReportServiceInstanceStatus(statuses);
        }

        /// <summary>
        /// Uses the same manager read as ClientService.GetServiceConfiguration, so both services
        /// return identical data for an id.
        /// </summary>
        public ServiceConfigurationContract GetServiceConfiguration(Int32 serviceId)
        {
            return _serviceManager.GetServiceConfiguration(serviceId);
        }

        public ServiceInstanceConfigurationContract GetServiceInstanceConfiguration(Int32 serviceInstanceId)
        {
            return _serviceManager.GetServiceInstanceConfiguration(serviceInstanceId);
        }
    }
}
