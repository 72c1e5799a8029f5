/*
 * Implements the WCF report contract that clients call to register service instances, push metric
 * data and status, fetch configuration and commands, and manage custom metrics and response-time
 * monitoring; every operation forwards unchanged to a ServiceManager taken from the container.
 */
using System;
using System.Collections.Generic;
using IXREMEX.ReportService.Contracts.DataContracts;
using IXREMEX.ReportService.Contracts.Services;
using IXREMEX.ReportService.Core;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;

namespace IXREMEX.ReportService
{
  public class ReportService : IReportService
  {
    #region fields
    private readonly ServiceManager _serviceManager;
    #endregion

    #region constructors
    /// <summary>
    /// ServiceHost is given only the type, so WCF builds instances with this parameterless
    /// constructor; the manager therefore comes from the container singleton, with whatever
    /// lifestyle its configuration gives ServiceManager.
    /// </summary>
    public ReportService()
    {
      _serviceManager = Container.Instance.Resolve<ServiceManager>();
    }
    #endregion

    #region service operations
    public ServiceInstanceContract RegisterServiceInstance(RegisterServiceInstanceContract registerContract)
    {
      return _serviceManager.RegisterServiceInstance(registerContract);
    }

    public Boolean IsInstanceAssociated(int serviceInstanceId)
    {
      return _serviceManager.IsInstanceAssociated(serviceInstanceId);
    }

    /// <summary>
    /// No argument checks happen here; null or empty lists reach ServiceManager exactly as passed.
    /// </summary>
    public void SendMetricData(ServiceInstanceContract serviceInstance, List<MetricDataContract> metricData)
    {
      _serviceManager.SendMetricData(serviceInstance, metricData);
    }

    public void ReportServiceInstanceStatus(int serviceInstanceId, ServiceStatusTypeDataContract status)
    {
      _serviceManager.ReportServiceInstanceStatus(serviceInstanceId, status);
    }

    public ServiceInstanceConfigurationContract GetServiceInstanceConfiguration(int serviceInstanceId)
    {
      return _serviceManager.GetServiceInstanceConfiguration(serviceInstanceId);
    }

    public List<CommandDataContract> GetCommands(int serviceInstanceId)
    {
      return _serviceManager.GetCommands(serviceInstanceId);
    }

    public void RemoveCommands(List<CommandDataContract> commands)
    {
      _serviceManager.RemoveCommands(commands);
    }

    /// <summary>
    /// Clients register custom metrics through here as contracts, while start-up registers the
    /// locally loaded ones through the manager directly.
    /// </summary>
    public bool RegisterCustomMetrics(List<CustomMeasuredMetricDataContract> metrics)
    {
      return _serviceManager.RegisterCustomMetrics(metrics);
    }

    public bool IsCustomMetricRegistered(string customMetricUniqueIndentifier)
    {
      return _serviceManager.IsCustomMetricRegistered(customMetricUniqueIndentifier);
    }

    /// <summary>
    /// Enabling, disabling and the enabled query all key on the service instance id; the bool
    /// results come straight from the manager.
    /// </summary>
    public bool EnableResponseTimeMonitoring(int serviceInstanceId, string requestUri)
    {
      return _serviceManager.EnableResponseTimeMonitoring(serviceInstanceId, requestUri);
    }

    public bool DisableResponseTimeMonitoring(int serviceInstanceId)
    {
      return _serviceManager.DisableResponseTimeMonitoring(serviceInstanceId);
    }

    public bool IsResponseTimeMonitoringEnabled(int serviceInstanceId)
    {
      return _serviceManager.IsResponseTimeMonitoringEnabled(serviceInstanceId);
    }
    #endregion
  }
}
