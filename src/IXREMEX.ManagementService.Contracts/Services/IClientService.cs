/*
 * Declares the client-facing WCF API as JSON over HTTP: GET operations take ids in the query
 * string, POST operations take a JSON body, and one DELETE removes an interval. Several templates
 * share a path. "/service" serves GetService, GetServices and CreateService, and
 * WebHttpQueryBehavior's selector separates them by HTTP method and by which query variables the
 * request carries. Every template names its query parameter the same as its variable, which that
 * selector relies on.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;

namespace IXREMEX.ManagementService.Contracts.Services
{
    [ServiceContract]
    public interface IClientService
    {
        /// <summary>
        /// A GET "/service?serviceId=5" is routed here, while a bare GET "/service" goes to
        /// GetServices, because this template scores higher only when serviceId is present.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/service?serviceId={serviceId}")]
        ServiceContract GetService(Int32 serviceId);

        /// <summary>
        /// Has no query variables, so it scores 0 in the selector and wins against GetService only
        /// when serviceId is absent.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/service")]
        List<ServiceContract> GetServices();

        /// <summary>
        /// The status change arrives as a JSON body, and the Boolean result is the only feedback
        /// the caller gets.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/servicestatuschange")]
        Boolean ChangeServiceStatus(ServiceStatusChangeOperationDataContract statusChange);

        /// <summary>
        /// Returns the metrics measured for a whole service, while GetServiceInstanceMetrics does
        /// the same for one instance.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/servicemetric?serviceId={serviceId}")]
        List<MeasuredMetricDataContract> GetServiceMetrics(Int32 serviceId);

        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceinstance?serviceInstanceId={serviceInstanceId}")]
        ServiceInstanceContract GetServiceInstance(Int32 serviceInstanceId);

        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceinstances?serviceId={serviceId}")]
        List<ServiceInstanceContract> GetServiceInstances(Int32 serviceId);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceinstancestatuschange")]
        Boolean ChangeServiceInstanceStatus(ServiceInstanceStatusChangeOperationDataContract statusChange);

        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceinstancemetric?serviceInstanceId={serviceInstanceId}")]
        List<MeasuredMetricDataContract> GetServiceInstanceMetrics(Int32 serviceInstanceId);

        /// <summary>
        /// This operation only reads, but it is POST so that the filter object can travel as a JSON
        /// body instead of query variables.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/metricdata")]
        List<GroupedMetricDataSamplesContract> GetMetricSamples(MetricDataFilterContract metricDataFilter);

        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/hardwareconfiguration?serviceInstanceId={serviceInstanceId}")]
        HardwareConfigurationContract GetHardwareConfiguration(Int32 serviceInstanceId);

        /// <summary>
        /// Shares "/service" with the two GETs and is kept apart from them by its POST method
        /// alone; it returns the created service as a contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/service")]
        ServiceContract CreateService(ServiceContract service);

        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceconfiguration?serviceId={serviceId}")]
        ServiceConfigurationContract GetServiceConfiguration(Int32 serviceId);

        /// <summary>
        /// Configuration is read through GET and written through POST on the same path, and the two
        /// are separated by method.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceconfiguration")]
        Boolean SendServiceConfiguration(ServiceConfigurationContract serviceConfiguration);

        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceinstanceconfiguration?serviceInstanceId={serviceInstanceId}")]
        ServiceInstanceConfigurationContract GetServiceInstanceConfiguration(Int32 serviceInstanceId);

        [OperationContract]
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, UriTemplate = "/getTree?serviceInstanceId={serviceInstanceId}")]
        DecisionNodeEntity GetTree(Int32 serviceInstanceId);

        /// <summary>
        /// Saving takes a different contract type from the one GetServiceInstanceConfiguration
        /// returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/serviceinstanceconfiguration")]
        Boolean SendServiceInstanceConfiguration(ServiceInstanceConfigurationSaveContract serviceInstanceConfiguration);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/markintervals")]
        Boolean MarkIntervals(MarkIntervalsContract markIntervals);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/treeconfiguration")]
        Boolean SendTreeConfiguration(TreeConfigurationContract treeConfiguration);

        /// <summary>
        /// Like GetMetricSamples, this is a read sent as POST so the filter object can travel in
        /// the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/intervals")]
        List<IntervalContract> GetIntervals(IntervalFilterContract intervalFilterContract);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/sendMessageToClient")]
        Boolean SendMessageToClient(CreateTreeContract createTreeContract);

        [OperationContract]
        [WebInvoke(Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/getLatestNotifications?serviceInstanceId={serviceInstanceId}")]
        LatestNotificationsContract GetLatestNotifications(Int32 serviceInstanceId);

        /// <summary>
        /// The only DELETE operation: the interval id comes from the query string and the Boolean
        /// reports the outcome.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/interval?id={id}")]
        Boolean RemoveInterval(Int32 id);
    }
}
