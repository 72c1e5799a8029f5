/*
 * Implements the management service contract as a WCF client. Every method forwards its arguments
 * to the same-named operation on the channel and returns that result unchanged, with no checks,
 * retries or conversion of its own. No constructor is declared, so the parameterless ClientBase
 * constructor is used, and it takes the endpoint and binding from configuration.
 */
using System.Collections.Generic;
using System.ServiceModel;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ManagementService.Contracts.Services;

namespace IXREMEX.ReportService.Core.Client
{
    /// <summary>
    /// Channel is the proxy that ClientBase opens for IManagementService; faults or communication
    /// errors from any call reach the caller as exceptions, because nothing here catches them.
    /// </summary>
    public class ManagementServiceClient : ClientBase<IManagementService>, IManagementService
    {
        #region Implementations of IManagementService

        public ServiceInstanceContract RegisterServiceInstance(ServiceInstanceContract serviceInstanceContract)
        {
            return Channel.RegisterServiceInstance(serviceInstanceContract);
        }

        public ReportServiceContract RegisterReportService()
        {
            return Channel.RegisterReportService();
        }

        public void SendHardwareConfiguration(HardwareConfigurationContract hardwareConfigurationContract)
        {
            Channel.SendHardwareConfiguration(hardwareConfigurationContract);
        }

        /// <summary>
        /// The batch goes out in a single call, serialized as the list stands when the call is
        /// made.
        /// </summary>
        public void SendMetricData(List<ServiceInstanceMetricDataContract> metricData)
        {
            Channel.SendMetricData(metricData);
        }

        public void RegisterCustomMetrics(List<CustomMeasuredMetricDataContract> metrics)
        {
            Channel.RegisterCustomMetrics(metrics);
        }

        public bool IsCustomMetricRegistered(string customMetricUniqueIndentifier)
        {
            return Channel.IsCustomMetricRegistered(customMetricUniqueIndentifier);
        }

        public List<CommandDataContract> GetCommands(List<ServiceInstanceContract> serviceInstances)
        {
            return Channel.GetCommands(serviceInstances);
        }

        public void RemoveCommands(List<CommandDataContract> commands)
        {
            Channel.RemoveCommands(commands);
        }

        public void ReportServiceInstanceStatus(List<ServiceInstanceStatusContract> statuses)
        {
            Channel.ReportServiceInstanceStatus(statuses);
        }

        public ServiceConfigurationContract GetServiceConfiguration(int serviceId)
        {
            return Channel.GetServiceConfiguration(serviceId);
        }

        public ServiceInstanceConfigurationContract GetServiceInstanceConfiguration(int serviceInstanceId)
        {
            return Channel.GetServiceInstanceConfiguration(serviceInstanceId);
        }

        #endregion
    }
}
