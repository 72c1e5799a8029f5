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
    [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any)]
    class ClientService : IClientService
    {
        private readonly ServiceManager _serviceManager;
        private readonly AlarmServiceManager _alarmManager;

        public ClientService()
        {
            _serviceManager = Container.Instance.Resolve<ServiceManager>();
            _alarmManager = Container.Instance.Resolve<AlarmServiceManager>();
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/service")]
        public List<ServiceContract> GetServices()
        {
            return _serviceManager.GetServices();
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/service?serviceId={serviceId}")]
        public ServiceContract GetService(Int32 serviceId)
        {
            return _serviceManager.GetService(serviceId);
        }

        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/servicestatuschange")]
        public Boolean ChangeServiceStatus(ServiceStatusChangeOperationDataContract statusChange)
        {
            _serviceManager.ChangeServiceStatus(statusChange);
            return true;
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/servicemetric?serviceId={serviceId}")]
        public List<MeasuredMetricDataContract> GetServiceMetrics(Int32 serviceId)
        {
            return _serviceManager.GetServiceMetrics(serviceId);
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceinstance?serviceInstanceId={serviceInstanceId}")]
        public ServiceInstanceContract GetServiceInstance(Int32 serviceInstanceId)
        {
            return _serviceManager.GetServiceInstance(serviceInstanceId);
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceinstances?serviceId={serviceId}")]
        public List<ServiceInstanceContract> GetServiceInstances(Int32 serviceId)
        {
            return _serviceManager.GetServiceInstances(serviceId);
        }

        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceinstancestatuschange")]
        public Boolean ChangeServiceInstanceStatus(ServiceInstanceStatusChangeOperationDataContract statusChange)
        {
            _serviceManager.ChangeServiceInstanceStatus(statusChange);
            return true;
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceinstancemetric?serviceInstanceId={serviceInstanceId}")]
        public List<MeasuredMetricDataContract> GetServiceInstanceMetrics(Int32 serviceInstanceId)
        {
            return _serviceManager.GetServiceInstanceMetrics(serviceInstanceId);
        }

        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/metricdata")]
        public List<GroupedMetricDataSamplesContract> GetMetricSamples(MetricDataFilterContract metricDataFilter)
        {
            return _serviceManager.GetMetricSamples(metricDataFilter);
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/hardwareconfiguration?serviceInstanceId={serviceInstanceId}")]
        public HardwareConfigurationContract GetHardwareConfiguration(Int32 serviceInstanceId)
        {
            return _serviceManager.GetHardwareConfiguration(serviceInstanceId);
        }

        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/service")]
        public ServiceContract CreateService(ServiceContract service)
        {
            return _serviceManager.CreateService(service);
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceconfiguration?serviceId={serviceId}")]
        public ServiceConfigurationContract GetServiceConfiguration(Int32 serviceId)
        {
            return _serviceManager.GetServiceConfiguration(serviceId);
        }

        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceconfiguration")]
        public Boolean SendServiceConfiguration(ServiceConfigurationContract serviceConfiguration)
        {
            return _serviceManager.ChangeServiceConfiguration(serviceConfiguration);
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceinstanceconfiguration?serviceInstanceId={serviceInstanceId}")]
        public ServiceInstanceConfigurationContract GetServiceInstanceConfiguration(Int32 serviceInstanceId)
        {
            return _serviceManager.GetServiceInstanceConfiguration(serviceInstanceId);
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/getTree?serviceInstanceId={serviceInstanceId}")]
        public DecisionNodeEntity GetTree(Int32 serviceInstanceId)
        {
            return _alarmManager.GetTree(serviceInstanceId);
        }

        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceinstanceconfiguration")]
        public Boolean SendServiceInstanceConfiguration(ServiceInstanceConfigurationSaveContract serviceInstanceConfiguration)
        {
            return _serviceManager.ChangeServiceInstanceConfiguration(serviceInstanceConfiguration);
        }

        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/markintervals")]
        public Boolean MarkIntervals(MarkIntervalsContract markIntervals)
        {
            return _serviceManager.MarkIntervals(markIntervals);
        }

        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/treeconfiguration")]
        public Boolean SendTreeConfiguration(TreeConfigurationContract treeConfiguration)
        {
            return _alarmManager.ChangeTreeConfiguration(treeConfiguration);
        }

        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/intervals")]
        public List<IntervalContract> GetIntervals(IntervalFilterContract intervalFilterContract)
        {
            return _alarmManager.GetIntervals(intervalFilterContract);
        }

        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/sendMessageToClient")]
        public Boolean SendMessageToClient(CreateTreeContract createTreeContract)
        {
            return _alarmManager.SendMessageToClient(createTreeContract);
        }

        [WebInvoke(Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/getLatestNotifications?serviceInstanceId={serviceInstanceId}")]
        public LatestNotificationsContract GetLatestNotifications(Int32 serviceInstanceId)
        {
            return _alarmManager.GetLatestNotifications(serviceInstanceId);
        }

        [WebInvoke(Method = "DELETE", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/interval?id={id}")]
        public Boolean RemoveInterval(Int32 id)
        {
            return _alarmManager.RemoveInterval(id);
        }
    }
}
