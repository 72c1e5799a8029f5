/*
 * Exposes JSON endpoints that let a web page create services, fetch chart metric and log data,
 * report and change service status, and read and save service configuration. Each action builds a
 * request contract from its parameters and passes it to the static ManagementServiceClient. It
 * then reshapes the reply into anonymous objects or tuples for Json. No action keeps state between
 * requests. The configuration read and save actions share the same four type tags ("int", "float",
 * "text", "date"), so a value the page reads can be posted back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.WebClient.Communication;
using IXREMEX.WebClient.Extensions;
using IXREMEX.WebClient.Helpers;
using IXREMEX.WebClient.Models;
using IXREMEX.WebClient.Resources;

namespace IXREMEX.WebClient.Controllers
{
    public class ServiceController : Controller
    {
        [HttpPost]
        public JsonResult CreateService(NewServiceModel model)
        {
            // Invalid input skips the remote call entirely and returns only the validation
            // messages, with no Success flag.
            if (ModelState.IsValid)
            {
                ServiceContract serviceCreated = ManagementServiceClient.CreateService(new ServiceContract()
                {
                    Name = model.Name
                });

                // A null reply from the client is the only failure signal checked here. It is
                // reported through ModelState under the empty key so it reaches the caller through
                // the same Errors list as validation messages.
                if (serviceCreated == null)
                {
                    ModelState.AddModelError("", "Service connection problem");
                    return Json(new
                    {
                        Errors = GetErrorsFromModelState()
                    });
                }

                // The page receives the new service's path built from the returned Id; for
                // example, Id 42 gives "/Web/Service/42".
                return Json(new
                {
                    Success = true,
                    ServiceInstancePath = string.Format("/Web/Service/{0}", serviceCreated.Id)
                });
            }

            return Json(new
            {
                Errors = GetErrorsFromModelState()
            });
        }

        [HttpGet]
        public JsonResult ChartMetricData(string metricType, int serviceId, string customMetricUniqueIndentifier, bool removeGaps)
        {
            var metricDataFilterContract = new MetricDataFilterContract()
            {
                Count = 100,
                Last = true,
                Filters = new List<MetricDataFilterItemContract>()
                {
                    new MetricDataFilterItemContract()
                    {
                        // Enum.Parse matches the enum member name case-sensitively and throws
                        // ArgumentException for an unknown name, so a bad metricType fails the
                        // request rather than returning empty data.
                        MetricDataType = (MetricDataTypeContract)Enum.Parse(typeof(MetricDataTypeContract), metricType),
                        CustomMetricUniqueIndentifier = customMetricUniqueIndentifier,
                        Id = serviceId,
                        DataMode = MetricDataFilterItemDataModeContract.Average,
                        SourceMode = MetricDataFilterItemSourceModeContract.Service
                    }
                }
            };

            var metricData = ManagementServiceClient.GetMetricData(metricDataFilterContract);
            // Cast throws InvalidCastException if the reply holds any contract that is not a
            // NumericMetricDataContract. Because LINQ is lazy, that exception surfaces when Json
            // serializes the result, not on this line.
            var orderedMetricData = metricData.SelectMany(x => x.MetricDataContracts).Cast<NumericMetricDataContract>();

            if (removeGaps)
            {
                // Gap removal runs on the flattened sequence, after data from every returned group
                // has been merged.
                orderedMetricData = MetricsDataHelper.RemoveGapsFromData(orderedMetricData);
            }

            // Each point becomes a Tuple, which the serializer writes as an object with Item1
            // (value, possibly null) and Item2 (the Date passed through ToUnixTime).
            var metricDataList = orderedMetricData.Select(x => new Tuple<double?, long>(x.Value, x.Date.ToUnixTime()));

            return Json(metricDataList, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public JsonResult PastChartMetricData(string metricType, int serviceId, DateTime dateFrom, DateTime dateTo, bool removeGaps)
        {
            // Same pipeline as ChartMetricData, but bounded by the caller's date range with Last
            // off and DataMode All. It passes no custom metric identifier, and Count is raised to
            // 172800.
            var metricDataFilterContract = new MetricDataFilterContract()
            {
                Count = 172800,
                Last = false,
                DateFrom = dateFrom,
                DateTo = dateTo,
                Filters = new List<MetricDataFilterItemContract>()
                {
                    new MetricDataFilterItemContract()
                    {
                        MetricDataType = (MetricDataTypeContract)Enum.Parse(typeof(MetricDataTypeContract), metricType),
                        Id = serviceId,
                        DataMode = MetricDataFilterItemDataModeContract.All,
                        SourceMode = MetricDataFilterItemSourceModeContract.Service
                    }
                }
            };

            var metricData = ManagementServiceClient.GetMetricData(metricDataFilterContract);
            var orderedMetricData = metricData.SelectMany(x => x.MetricDataContracts).Cast<NumericMetricDataContract>();

            if (removeGaps)
            {
                orderedMetricData = MetricsDataHelper.RemoveGapsFromData(orderedMetricData);
            }

            var metricDataList = orderedMetricData.Select(x => new Tuple<double?, long>(x.Value, x.Date.ToUnixTime()));

            return Json(metricDataList, JsonRequestBehavior.AllowGet);
        }

        public JsonResult LogData(int serviceId)
        {
            var metricDataFilterContract = new MetricDataFilterContract()
            {
                Count = 100,
                Last = true,
                Filters = new List<MetricDataFilterItemContract>()
                {
                    new MetricDataFilterItemContract()
                    {
                        MetricDataType = MetricDataTypeContract.Log, 
                        Id = serviceId,
                        DataMode = MetricDataFilterItemDataModeContract.All,
                        SourceMode = MetricDataFilterItemSourceModeContract.Service
                    }
                }
            };

            // Log entries are flattened across all returned groups. Any entry that is not a
            // LogMetricDataContract makes the Cast throw during serialization.
            var metricData = ManagementServiceClient.GetMetricData(metricDataFilterContract)
                .SelectMany(x => x.MetricDataContracts)
                .Cast<LogMetricDataContract>();
            // Each tuple carries the message, the converted date, the log level's enum name and
            // the originating instance id, which may be null.
            var metricDataList = metricData.Select(x => new Tuple<string, long, string, int?>(x.Message, x.Date.ToUnixTime(), x.LogLevelType.ToString(), x.ServiceInstanceId));

            return Json(metricDataList, JsonRequestBehavior.AllowGet);
        }

        public JsonResult Status(int serviceId)
        {
            var serviceInstances = ManagementServiceClient.GetServiceInstances(serviceId);
            // Grouping by Status yields one group per distinct status, in order of first
            // appearance among the returned instances.
            var statuses = serviceInstances.GroupBy(x => x.Status)
                .ToList();

            var message = new StringBuilder();
            // Builds a comma-separated summary. For example, instances Running, Running, Stopped
            // give the localized Running text plus " (2)", then ", ", then the Stopped text plus "
            // (1)". No instances give an empty string.
            for (var i = 0; i < statuses.Count; i++)
            {
                var status = statuses[i];
                // The resource key is "ServiceStatus" followed by the enum member name, so each
                // status value needs a matching entry in LocalizedStrings.
                message.Append(LocalizedStrings.Current[string.Format("ServiceStatus{0}", status.Key)]);

                // Counts are appended only when more than one distinct status exists, so a uniform
                // set shows just the status text.
                if (statuses.Count > 1)
                {
                    message.Append(string.Format(" ({0})", status.Count()));
                }

                if (i < statuses.Count - 1)
                {
                    message.Append(", ");
                }
            }

            var hasStartedServices = statuses.Any(x => x.Key == ServiceStatusTypeDataContract.Running);
            var hasStoppedServices = statuses.Any(x => x.Key == ServiceStatusTypeDataContract.Stopped);
            var hasRunningServices = statuses.Any(x => x.Key == ServiceStatusTypeDataContract.Running);

            return Json(new
            {
                StatusText = message.ToString(),
                HasStartedService = hasStartedServices,
                HasStoppedServices = hasStoppedServices,
                HasRunningServices = hasRunningServices
            }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult ChangeStatus(int serviceId, string operation)
        {
            // The operation name goes through Enum.Parse, so an unknown or wrongly cased name
            // throws before the client is called. The anti-forgery token must accompany the post.
            var changeStatusSuccess = ManagementServiceClient.ChangeServiceStatus(new ServiceInstanceStatusChangeOperationDataContract()
            {
                Operation = (ServiceStatusOperationTypeDataContract)Enum.Parse(typeof(ServiceStatusOperationTypeDataContract), operation),
                ServiceId = serviceId
            });
            return Json(new
            {
                ChangeStatusResult = changeStatusSuccess
            }, JsonRequestBehavior.AllowGet);
        }

        public JsonResult ConfigurationData(int serviceId)
        {
            // Reads the stored configuration and converts each typed item into a
            // ConfigurationItemModel. The Type tag tells the page how to edit the value and is
            // read back by the POST overload.
            var serviceConfigurationContract = ManagementServiceClient.GetServiceConfiguration(serviceId);

            var configurationItems = new List<ConfigurationItemModel>();
            foreach (var configItem in serviceConfigurationContract.ConfigurationItems)
            {
                // Each item is checked against the four supported contract types in turn and
                // tagged to match.
                if (configItem is IntegerConfigurationItemContract)
                {
                    var ci = configItem as IntegerConfigurationItemContract;
                    configurationItems.Add(new ConfigurationItemModel()
                    {
                        Value = ci.Value,
                        Name = ci.Name,
                        Type = "int"
                    });
                }
                else if (configItem is FloatConfigurationItemContract)
                {
                    var ci = configItem as FloatConfigurationItemContract;
                    configurationItems.Add(new ConfigurationItemModel()
                    {
                        Value = ci.Value,
                        Name = ci.Name,
                        Type = "float"
                    });
                }
                else if (configItem is TextConfigurationItemContract)
                {
                    var ci = configItem as TextConfigurationItemContract;

                    configurationItems.Add(new ConfigurationItemModel()
                    {
                        Value = ci.Value,
                        Name = ci.Name,
                        Type = "text"
                    });
                }
                else if (configItem is DateConfigurationItemContract)
                {
                    var ci = configItem as DateConfigurationItemContract;

                    configurationItems.Add(new ConfigurationItemModel()
                    {
                        Value = ci.Value,
                        Name = ci.Name,
                        Type = "date"
                    });
                }
                else
                {
                    // An item of any other type aborts the whole response, so no partial list is
                    // returned.
                    throw new NotSupportedException();
                }
            }

            return Json(
                configurationItems, 
                JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult ConfigurationData(ConfigurationSaveModel configurationModel)
        {
            // One UtcNow value stamps the configuration and every item, so they all share an
            // identical ModifiedDate.
            var now = DateTime.UtcNow;
            var serviceConfigurationContract = new ServiceConfigurationContract()
            {
                ServiceId = configurationModel.Id,
                ModifiedDate = now,
                ConfigurationItems = new List<ConfigurationItemContract>()
            };

            // A null Items list still sends a configuration with an empty item list to the
            // service.
            if (configurationModel.Items != null)
            {
                foreach (var configItem in configurationModel.Items)
                {
                    // Items whose Type matches none of the four tags fall through the switch
                    // without a default and are left out of the saved configuration.
                    switch (configItem.Type)
                    {
                        case "int":
                            serviceConfigurationContract.ConfigurationItems.Add(new IntegerConfigurationItemContract()
                            {
                                Value = int.Parse(configItem.Value.ToString(), CultureInfo.InvariantCulture),
                                Name = configItem.Name,
                                ModifiedDate = now
                            });
                            break;

                        case "float":
                            serviceConfigurationContract.ConfigurationItems.Add(new FloatConfigurationItemContract()
                            {
                                Value = double.Parse(configItem.Value.ToString(), CultureInfo.InvariantCulture),
                                Name = configItem.Name,
                                ModifiedDate = now
                            });
                            break;
                        
                        case "text":
                            serviceConfigurationContract.ConfigurationItems.Add(new TextConfigurationItemContract()
                            {
                                Value = Convert.ToString(configItem.Value),
                                Name = configItem.Name,
                                ModifiedDate = now
                            });
                            break;

                        case "date":
                            serviceConfigurationContract.ConfigurationItems.Add(new DateConfigurationItemContract()
                            {
                                Value = Convert.ToDateTime(configItem.Value),
                                Name = configItem.Name,
                                ModifiedDate = now
                            });
                            break;
                    }
                }
            }

            // The boolean reply from the service is returned as-is, so the page sees true or false
            // with no error detail.
            bool result = ManagementServiceClient.ChangeServiceConfiguration(serviceConfigurationContract);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        private IEnumerable<string> GetErrorsFromModelState()
        {
            // Flattens the messages from every ModelState key into one sequence. The sequence is
            // lazy and is read when Json serializes it.
            return ModelState
                .SelectMany(x => x.Value.Errors
                    .Select(error => error.ErrorMessage));
        }
    }
}
