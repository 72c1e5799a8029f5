/*
 * Declares the WCF contract that report services call, without web attributes. Through it they
 * register instances and report services, push hardware configuration, metric data and instance
 * status, register custom metrics, and read configurations. Commands are fetched with GetCommands
 * and taken away by a separate RemoveCommands call, and most operations take lists so that one
 * call covers several items.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;

namespace IXREMEX.ManagementService.Contracts.Services
{
    [ServiceContract]
    public interface IManagementService
    {
        [OperationContract]
        ServiceInstanceContract RegisterServiceInstance(ServiceInstanceContract serviceInstanceContract);

        [OperationContract]
        ReportServiceContract RegisterReportService();

        [OperationContract]
        void SendHardwareConfiguration(HardwareConfigurationContract hardwareConfigurationContract);

        [OperationContract]
        void SendMetricData(List<ServiceInstanceMetricDataContract> metricData);

        [OperationContract]
        void RegisterCustomMetrics(List<CustomMeasuredMetricDataContract> metrics);

        /// <summary>
        /// Takes only the identifier string and answers whether a custom metric with it is already
        /// known, so a caller can check before registering.
        /// </summary>
        [OperationContract]
        Boolean IsCustomMetricRegistered(String customMetricUniqueIndentifier);

        /// <summary>
        /// One call returns commands for every instance in the list, so a report service can poll
        /// for all of its instances at once.
        /// </summary>
        [OperationContract]
        List<CommandDataContract> GetCommands(List<ServiceInstanceContract> serviceInstances);

        [OperationContract]
        void RemoveCommands(List<CommandDataContract> commands);

        [OperationContract]
        void ReportServiceInstanceStatus(List<ServiceInstanceStatusContract> statuses);

        [OperationContract]
        ServiceConfigurationContract GetServiceConfiguration(Int32 serviceId);

        [OperationContract]
        ServiceInstanceConfigurationContract GetServiceInstanceConfiguration(Int32 serviceInstanceId);
    }
}
