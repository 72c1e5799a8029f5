using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ManagementService.Contracts.DataContracts;

namespace IXREMEX.WebClient.Communication
{
    /// <summary>
    /// Client used for communication with management service.
    /// </summary>
    public class ManagementServiceClient
    {
        /// <summary>
        /// Service URI.
        /// </summary>
        private static readonly string BaseUri = AppConfiguration.GetValue<string>("managementServiceAddress");

        /// <summary>
        /// Gets all services.
        /// </summary>
        /// <returns>List of <see cref="ServiceContract"/>.</returns>
        public static List<ServiceContract> GetServices()
        {
            // Every path starts with '/' and is appended to BaseUri as is, so the configured
            // address must not end with a slash.
            return Get<List<ServiceContract>>("/service");
        }

        /// <summary>
        /// Gets a specific service by ID.
        /// </summary>
        /// <param name="serviceId">Service ID.</param>
        /// <returns><see cref="ServiceContract"/>.</returns>
        public static ServiceContract GetService(int serviceId)
        {
            return Get<ServiceContract>($"/service?serviceId={serviceId}");
        }


        /// <summary>
        /// Gets a specified service instance.
        /// </summary>
        /// <param name="serviceInstanceId">Service instance ID.</param>
        /// <returns><see cref="ServiceInstanceContract"/>.</returns>
        public static ServiceInstanceContract GetServiceInstance(int serviceInstanceId)
        {
            return Get<ServiceInstanceContract>($"/serviceinstance?serviceInstanceId={serviceInstanceId}");
        }

        /// <summary>
        /// Gets all service instances for a specified service.
        /// </summary>
        /// <param name="serviceId">Service ID.</param>
        /// <returns>List of <see cref="ServiceInstanceContract"/>.</returns>
        public static List<ServiceInstanceContract> GetServiceInstances(int serviceId)
        {
            return Get<List<ServiceInstanceContract>>($"/serviceinstances?serviceId={serviceId}");
        }

        /// <summary>
        /// Gets all measured metric data for a specified service instance.
        /// </summary>
        /// <param name="serviceInstanceId">Service instance ID.</param>
        /// <returns>List of <see cref="MeasuredMetricDataContract"/>.</returns>
        public static List<MeasuredMetricDataContract> GetServiceInstanceMetrics(int serviceInstanceId)
        {
            return Get<List<MeasuredMetricDataContract>>($"/serviceinstancemetric?serviceInstanceId={serviceInstanceId}");
        }

        /// <summary>
        /// Gets all measured metrics for a specified service.
        /// </summary>
        /// <param name="serviceId">Service ID.</param>
        /// <returns>List of <see cref="MeasuredMetricDataContract"/>.</returns>
        public static List<MeasuredMetricDataContract> GetServiceMetrics(int serviceId)
        {
            return Get<List<MeasuredMetricDataContract>>($"/servicemetric?serviceId={serviceId}");
        }

        /// <summary>
        /// Gets metric data samples based on specified filter.
        /// </summary>
        /// <param name="metricFilter">Metric data filter - <see cref="MetricDataFilterContract"/>.</param>
        /// <returns>Grouped collection of <see cref="MetricDataSampleContract"/>, grouped by service instance.</returns>
        public static List<GroupedMetricDataSamplesContract> GetMetricData(MetricDataFilterContract metricFilter)
        {
            // The filter travels as a JSON body, which is why this read uses POST.
            return Post<List<GroupedMetricDataSamplesContract>>("/metricdata", metricFilter);
        }

        /// <summary>
        /// Gets the current hardware configuration.
        /// </summary>
        /// <returns><see cref="HardwareConfigurationContract"/>.</returns>
        public static HardwareConfigurationContract GetHardwareConfiguration(int serviceInstanceId)
        {
            return Get<HardwareConfigurationContract>($"/hardwareconfiguration?serviceInstanceId={serviceInstanceId}");
        }

        /// <summary>
        /// Executes a service instance status change operation.
        /// </summary>
        /// <param name="statusChange">Service instance status change <see cref="ServiceInstanceStatusChangeOperationDataContract"/>.</param>
        /// <returns>True, if operation was successful, false otherwise.</returns>
        public static bool ChangeServiceInstanceStatus(ServiceInstanceStatusChangeOperationDataContract statusChange)
        {
            // Post<bool> expects the service to answer with a bare JSON true or false.
            return Post<bool>("/serviceinstancestatuschange", statusChange);
        }

        /// <summary>
        /// Executes a service status change operation.
        /// </summary>
        /// <param name="statusChange">Service status change <see cref="ServiceInstanceStatusChangeOperationDataContract"/>.</param>
        /// <returns>True, if operation was successful, false otherwise.</returns>
        public static bool ChangeServiceStatus(ServiceInstanceStatusChangeOperationDataContract statusChange)
        {
            return Post<bool>("/servicestatuschange", statusChange);
        }

        /// <summary>
        /// Creates new service.
        /// </summary>
        /// <param name="service">Service contract.</param>
        /// <returns>Service contract of the new service.</returns>
        public static ServiceContract CreateService(ServiceContract service)
        {
            return Post<ServiceContract>("/service", service);
        }

        /// <summary>
        /// Gets the service configuration.
        /// </summary>
        /// <returns><see cref="ServiceConfigurationContract"/>.</returns>
        public static ServiceConfigurationContract GetServiceConfiguration(int serviceId)
        {
            return Get<ServiceConfigurationContract>($"/serviceconfiguration?serviceId={serviceId}");
        }

        /// <summary>
        /// Changes the service configuration.
        /// </summary>
        /// <param name="serviceConfiguration">Service confiugration data contract.</param>
        /// <returns>True, if configuration was successfully changed, false otherwise.</returns>
        public static bool ChangeServiceConfiguration(ServiceConfigurationContract serviceConfiguration)
        {
            return Post<bool>("/serviceconfiguration", serviceConfiguration);
        }

        public static ServiceInstanceConfigurationContract GetServiceInstanceConfiguration(int serviceInstanceId)
        {
            return Get<ServiceInstanceConfigurationContract>($"/serviceinstanceconfiguration?serviceInstanceId={serviceInstanceId}");
        }

        public static bool ChangeServiceInstanceConfiguration(ServiceInstanceConfigurationSaveContract serviceInstanceConfiguration)
        {
            return Post<bool>("/serviceinstanceconfiguration", serviceInstanceConfiguration);
        }

        /// <summary>
        /// Same contract as the other boolean posts: the reply body must be a JSON boolean.
        /// </summary>
        public static bool MarkIntervals(MarkIntervalsContract markIntervalsContract)
        {
            return Post<bool>("/markintervals", markIntervalsContract);
        }

        public static DecisionNodeEntity GetTree(int serviceInstanceId)
        {
            return Get<DecisionNodeEntity>($"/getTree?serviceInstanceId={serviceInstanceId}");
        }

        public static bool SendMessageToClient(CreateTreeContract createTreeContract)
        {
            return Post<bool>("/sendMessageToClient", createTreeContract);
        }

        public static LatestNotificationsContract GetLatestNotifications(int serviceInstanceId)
        {
            return Get<LatestNotificationsContract>($"/getLatestNotifications?serviceInstanceId={serviceInstanceId}");
        }

        /// <summary>
        /// The filter is sent as a JSON body, and the reply is deserialized into a list of
        /// intervals.
        /// </summary>
        public static List<IntervalContract> GetIntervals(IntervalFilterContract intervalFilter)
        {
            return Post<List<IntervalContract>>("/intervals", intervalFilter);
        }

        /// <summary>
        /// No response body is read. The response is disposed only to release the connection, and a
        /// non-success status makes GetResponse throw WebException.
        /// </summary>
        public static void RemoveInterval(int id)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BaseUri + "/interval?id=" + id);
            request.Method = "DELETE";
            request.Accept = "application/json";
            using (WebResponse response = request.GetResponse())
            {
            }
        }

        public static bool SaveTreeConfiguration(TreeConfigurationContract treeConfigurationContract)
        {
            return Post<bool>("/treeconfiguration", treeConfigurationContract);
        }
        /// <summary>
        /// Executes a specified request.
        /// </summary>
        /// <typeparam name="T">Type of output object.</typeparam>
        /// <param name="relativeUriPart">Relative part of URI.</param>
        /// <returns>Output object of type <typeparamref name="T"/>, if valid output, default otherwise.</returns>
        private static T Get<T>(string relativeUriPart)
        {
            // GetResponse throws WebException for error status codes, so failures reach the caller
            // as exceptions, not as default values.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BaseUri + relativeUriPart);
            request.Method = "GET";
            request.Accept = "application/json";
            using (WebResponse response = request.GetResponse())
            {
                // An empty body yields default(T), which is null for classes and false for bool.
                // ContentLength is -1 when the length is unknown, and deserialization is still
                // attempted then.
                if (response.ContentLength == 0)
                    return default(T);

                using (Stream serviceResponse = response.GetResponseStream())
                {
                    if (serviceResponse == null)
                        return default(T);

                    // The JSON member names sent by the service must match the data contract of T,
                    // or the members stay at their defaults.
                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(serviceResponse);
                }
            }
        }

        /// <summary>
        /// Executes a specified post request.
        /// </summary>
        /// <typeparam name="T">Type of output object.</typeparam>
        /// <param name="relativeUriPart"></param>
        /// <param name="data">Input object.</param>
        /// <returns>Output object of type <typeparamref name="T"/>, if valid output, default otherwise.</returns>
        private static T Post<T>(string relativeUriPart, object data)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BaseUri + relativeUriPart);
            request.Method = "POST";
            // Accept and ContentType are both set to JSON, since the request body and the reply
            // are both JSON.
            request.Accept = request.ContentType = "application/json";

            // The body must be fully written and the stream closed before GetResponse is called.
            // The serializer uses the runtime type of data, and a null data throws at GetType.
            using (Stream requestStream = request.GetRequestStream())
            {
                new DataContractJsonSerializer(data.GetType()).WriteObject(requestStream, data);
            }

            WebResponse response = request.GetResponse();
            using (Stream serviceResponse = response.GetResponseStream())
            {
                if (serviceResponse == null)
                    return default(T);

                // For bool results the service must reply with a JSON boolean. An empty body makes
                // ReadObject throw, not return default.
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(serviceResponse);
            }
        }
    }
}
