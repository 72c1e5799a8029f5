/*
 * Defines the WCF operations a monitored service instance calls on the report service:
 * registering, sending metrics and status, fetching configuration and commands, registering custom
 * metrics, and switching response-time monitoring. RegisterServiceInstance returns the
 * ServiceInstanceContract that SendMetricData takes back; the other instance-level operations
 * identify the instance by its integer id.
 */
namespace IXREMEX.ReportService.Contracts.Services
{
    using DataContracts;
    using ManagementService.Contracts.DataContracts;
    using ManagementService.Contracts.DataContracts.Alarms;
    using System.Collections.Generic;
    using System.ServiceModel;

    [ServiceContract]
    public interface IReportService
    {
        #region Registration

        /// <summary>
        /// The parameter may arrive as RegisterWindowsServiceInstanceContract, since the base
        /// contract declares that subtype as a known type.
        /// </summary>
        [OperationContract]
        ServiceInstanceContract RegisterServiceInstance(RegisterServiceInstanceContract registerContract);

        [OperationContract]
        bool IsInstanceAssociated(int serviceInstanceId);

        #endregion

        #region Reporting

        [OperationContract]
        void SendMetricData(ServiceInstanceContract serviceInstance, List<MetricDataContract> metricData);

        [OperationContract]
        void ReportServiceInstanceStatus(int serviceInstanceId, ServiceStatusTypeDataContract status);

        #endregion

        #region Action Retrieval

        [OperationContract]
        ServiceInstanceConfigurationContract GetServiceInstanceConfiguration(int serviceInstanceId);

        [OperationContract]
        List<CommandDataContract> GetCommands(int serviceInstanceId);

        /// <summary>
        /// Takes the same command contract type that GetCommands returns.
        /// </summary>
        [OperationContract]
        void RemoveCommands(List<CommandDataContract> commands);

        #endregion

        #region Custom

        [OperationContract]
        bool RegisterCustomMetrics(List<CustomMeasuredMetricDataContract> metrics);

        [OperationContract]
        bool IsCustomMetricRegistered(string customMetricUniqueIndentifier);

        #endregion

        #region Response Time Monitoring

        /// <summary>
        /// Only enabling needs a request URI; disabling and the status check identify the instance
        /// by id alone.
        /// </summary>
        [OperationContract]
        bool EnableResponseTimeMonitoring(int serviceInstanceId, string requestUri);

        [OperationContract]
        bool DisableResponseTimeMonitoring(int serviceInstanceId);

        [OperationContract]
        bool IsResponseTimeMonitoringEnabled(int serviceInstanceId);

        #endregion
    }
}
