/*
 * JSON endpoints behind a single service instance's page: recent and past numeric metric series,
 * recent log entries, reading and changing status, and reading and saving configuration. Each
 * action builds a data contract, calls the static ManagementServiceClient, and returns the result
 * as JSON with GET allowed. Metric reads flatten the grouped results and cast each entry to the
 * contract type they expect. Numeric series can pass through RemoveGapsFromData, and all dates go
 * out as Unix time. Configuration is read as items tagged "int", "float", "text" or "date", and
 * the POST overload parses items back by those same tags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.WebClient.Communication;
using IXREMEX.WebClient.Extensions;
using IXREMEX.WebClient.Helpers;
using IXREMEX.WebClient.Models;

namespace IXREMEX.WebClient.Controllers
{
	public class ServiceInstanceController : Controller
	{
		[HttpGet]
		public JsonResult ChartMetricData(string metricType, int serviceInstanceId, string customMetricUniqueIndentifier, bool removeGaps)
		{
			// Asks for only the newest 100 points (Last = true) of one instance, with no date
			// range.
			var filter = new MetricDataFilterContract
			{
				Count = 100,
				Last = true,
				Filters = new List<MetricDataFilterItemContract>
				{
					new MetricDataFilterItemContract
					{
						// Enum.Parse here is case-sensitive and throws ArgumentException for a
						// name that is not a MetricDataTypeContract member.
						MetricDataType = (MetricDataTypeContract)Enum.Parse(typeof(MetricDataTypeContract), metricType),
						CustomMetricUniqueIndentifier = customMetricUniqueIndentifier,
						Id = serviceInstanceId,
						DataMode = MetricDataFilterItemDataModeContract.All,
						SourceMode = MetricDataFilterItemSourceModeContract.ServiceInstance
					}
				}
			};
			var groupedData = ManagementServiceClient.GetMetricData(filter);
			// Every entry in every group is cast to NumericMetricDataContract. Cast is deferred,
			// so a non-numeric entry throws InvalidCastException only when the JSON result
			// enumerates the sequence.
			var data = groupedData.SelectMany(x => x.MetricDataContracts).Cast<NumericMetricDataContract>();

			if(removeGaps)
			{
				data = data.RemoveGapsFromData();
			}
				
			// Each point is sent as {value, date}, with the date converted by ToUnixTime.
			var returnData = data.Select(x => new {value = x.Value, date = x.Date.ToUnixTime()});

			return Json(returnData, JsonRequestBehavior.AllowGet);
		}

		[HttpGet]
		public JsonResult PastChartMetricData(string metricType, int serviceInstanceId, DateTime dateFrom, DateTime dateTo, bool removeGaps)
		{
			// Bounded by a date range, with Last = false and a cap of 172800 points. Unlike
			// ChartMetricData, no custom metric identifier is passed.
			var filter = new MetricDataFilterContract
			{
				Count = 172800,
				Last = false,
				DateFrom = dateFrom.ToUniversalTime(),
				DateTo = dateTo.ToUniversalTime(),
				Filters = new List<MetricDataFilterItemContract>
				{
					new MetricDataFilterItemContract
					{
						MetricDataType = (MetricDataTypeContract)Enum.Parse(typeof(MetricDataTypeContract), metricType),
						Id = serviceInstanceId,
						DataMode = MetricDataFilterItemDataModeContract.All,
						SourceMode = MetricDataFilterItemSourceModeContract.ServiceInstance
					}
				}
			};
			var groupedData = ManagementServiceClient.GetMetricData(filter);
			var data = groupedData.SelectMany(x => x.MetricDataContracts).Cast<NumericMetricDataContract>();

			if(removeGaps)
			{
				data = data.RemoveGapsFromData();
			}

			var returnData = data.Select(x => new { value = x.Value, date = x.Date.ToUnixTime() });

			return Json(returnData, JsonRequestBehavior.AllowGet);
		}

		public JsonResult LogData(int serviceInstanceId)
		{
			var filter = new MetricDataFilterContract
			{
				Count = 100,
				Last = true,
				Filters = new List<MetricDataFilterItemContract>
				{
					new MetricDataFilterItemContract
					{
						// The type is fixed to Log, which is why every entry below can be cast to
						// LogMetricDataContract.
						MetricDataType = MetricDataTypeContract.Log,
						Id = serviceInstanceId,
						DataMode = MetricDataFilterItemDataModeContract.All,
						SourceMode = MetricDataFilterItemSourceModeContract.ServiceInstance
					}
				}
			};
			var groupedData = ManagementServiceClient.GetMetricData(filter);

			// Each log entry becomes {message, date, type}, with the log level sent as its enum
			// name.
			var returnData = groupedData.SelectMany(x => x.MetricDataContracts).Cast<LogMetricDataContract>().Select(x => new { message = x.Message, date = x.Date.ToUnixTime(), type = x.LogLevelType.ToString() });
			
			return Json(returnData, JsonRequestBehavior.AllowGet);
		}

		public JsonResult Status(int serviceInstanceId)
		{
			// The statusString resource key is built from the status name: a status named X is
			// looked up as "ServiceStatusX".
			var instance = ManagementServiceClient.GetServiceInstance(serviceInstanceId);
			return Json(new
			{
				status = instance.Status.ToString(),
				statusString = Resources.LocalizedStrings.Current[$"ServiceStatus{instance.Status}"]
			}, JsonRequestBehavior.AllowGet);
		}

		[HttpPost]
		[ValidateAntiForgeryToken]
		public JsonResult ChangeStatus(int serviceInstanceId, string operation)
		{
			// An operation string that matches no ServiceStatusOperationTypeDataContract member
			// makes Enum.Parse throw before the service is called.
			var statusChange = new ServiceInstanceStatusChangeOperationDataContract
			{
				Operation = (ServiceStatusOperationTypeDataContract)Enum.Parse(typeof(ServiceStatusOperationTypeDataContract), operation),
				ServiceId = serviceInstanceId
			};

			var result = ManagementServiceClient.ChangeServiceInstanceStatus(statusChange);
			// Whatever ChangeServiceInstanceStatus returns is wrapped as {success}.
			return Json(new
			{
				success = result
			}, JsonRequestBehavior.AllowGet);
		}

		public JsonResult ConfigurationData(int serviceInstanceId)
		{
			var configuration = ManagementServiceClient.GetServiceInstanceConfiguration(serviceInstanceId);

			var configurationModel = new List<ConfigurationItemModel>();
			// Each item is mapped by its runtime contract type to a model carrying the tag string
			// that the POST overload switches on.
			foreach(var item in configuration.ServiceInstanceConfigurationItems)
			{
				if(item is IntegerConfigurationItemContract)
				{
					var itemInt = (IntegerConfigurationItemContract)item;
					configurationModel.Add(new ConfigurationItemModel { Name = itemInt.Name, Value = itemInt.Value, Type = "int" });
				}
				else if(item is FloatConfigurationItemContract)
				{
					var itemFloat = (FloatConfigurationItemContract)item;
					configurationModel.Add(new ConfigurationItemModel { Name = itemFloat.Name, Value = itemFloat.Value, Type = "float" });
				}
				else if(item is TextConfigurationItemContract)
				{
					var itemText = (TextConfigurationItemContract)item;
					configurationModel.Add(new ConfigurationItemModel { Name = itemText.Name, Value = itemText.Value, Type = "text" });
				}
				else if(item is DateConfigurationItemContract)
				{
					var itemDate = (DateConfigurationItemContract)item;
					configurationModel.Add(new ConfigurationItemModel { Name = itemDate.Name, Value = itemDate.Value, Type = "date" });
				}
				else
				{
					// Any other item type aborts the whole response rather than skipping that
					// item.
					throw new NotSupportedException();
				}
			}
			return Json(configurationModel, JsonRequestBehavior.AllowGet);
		}

		[HttpPost]
		public JsonResult ConfigurationData(ConfigurationSaveModel configurationModel)
		{
			// Taken once, so every saved item carries the same ModifiedDate.
			var now = DateTime.UtcNow;
			var configurationContract = new ServiceInstanceConfigurationSaveContract
			{
				ServiceInstanceId = configurationModel.Id,
				ServiceInstanceConfigurationItems = new List<ConfigurationItemContract>()
			};

			// A null Items list still sends a save, with an empty item list.
			if(configurationModel.Items != null)
			{
				foreach(var item in configurationModel.Items)
				{
					// Items whose Type is none of the four tags are skipped silently.
					switch(item.Type)
					{
						case "int":
							// Value arrives as object. It is turned into a string and parsed with
							// invariant culture, so "3.5" parses as a float on any server culture.
							// A non-numeric value throws FormatException, and a null Value throws
							// NullReferenceException.
							configurationContract.ServiceInstanceConfigurationItems.Add(new IntegerConfigurationItemContract { Name = item.Name, Value = int.Parse(item.Value.ToString(), CultureInfo.InvariantCulture), ModifiedDate = now });
							break;
						case "float":
							configurationContract.ServiceInstanceConfigurationItems.Add(new FloatConfigurationItemContract { Name = item.Name, Value = double.Parse(item.Value.ToString(), CultureInfo.InvariantCulture), ModifiedDate = now });
							break;
						case "text":
							configurationContract.ServiceInstanceConfigurationItems.Add(new TextConfigurationItemContract { Name = item.Name, Value = Convert.ToString(item.Value), ModifiedDate = now });
							break;
						case "date":
							// When Value is a string, Convert.ToDateTime parses it with the
							// current culture; a null Value gives DateTime.MinValue.
							configurationContract.ServiceInstanceConfigurationItems.Add(new DateConfigurationItemContract { Name = item.Name, Value = Convert.ToDateTime(item.Value), ModifiedDate = now });
							break;
					}
				}
			}

			// The service's result is returned as JSON unchanged.
			var result = ManagementServiceClient.ChangeServiceInstanceConfiguration(configurationContract);

			return Json(result, JsonRequestBehavior.AllowGet);
		}
	}
}
