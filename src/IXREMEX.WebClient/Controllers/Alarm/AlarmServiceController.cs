/*
 * Exposes JSON endpoints that pass browser requests on to the management service through
 * ManagementServiceClient and return its answers. Each action builds or forwards a contract, makes
 * blocking HTTP calls and wraps the result with Json. SaveConfiguration is the only action that
 * turns raw form strings into enum-typed contracts before sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.WebClient.Communication;


namespace IXREMEX.WebClient.Controllers.Alarm
{
    public class AlarmServiceController : Controller
    {
        [HttpPost]
        public JsonResult MarkIntervals(MarkIntervalsContract item)
        {
            var result = ManagementServiceClient.MarkIntervals(item);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult SendMessageToClient(CreateTreeContract item)
        {
            var result = ManagementServiceClient.SendMessageToClient(item);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult RemoveInterval(int id)
        {
            ManagementServiceClient.RemoveInterval(id);
            // The removal call yields no value, so an empty JsonResult is returned. An error
            // status from the service surfaces as a WebException thrown by GetResponse rather than
            // as a result.
            return new JsonResult();
        }

        [HttpPost]
        public JsonResult SaveConfiguration(int serviceInstanceId, string algorithm, List<string> metricTypes, List<string> computedMetricTypes)
        {
            // A missing list binds as null and becomes an empty list. Enum.Parse is case-sensitive
            // and also accepts numeric strings, so any name outside the enum throws
            // ArgumentException and aborts the whole save.
            List<TreeConfigurationMetricDataTypeContract> metricValueTypes = (metricTypes ?? new List<string>()).Select(type => (TreeConfigurationMetricDataTypeContract)Enum.Parse(typeof(TreeConfigurationMetricDataTypeContract), type)).ToList();
            List<ComputedMetricDataTypeContract> computedMetricValueTypes = (computedMetricTypes ?? new List<string>()).Select(type => (ComputedMetricDataTypeContract)Enum.Parse(typeof(ComputedMetricDataTypeContract), type)).ToList();

            TreeConfigurationContract treeConfigurationContract = new TreeConfigurationContract
            {
                MetricTypes = metricValueTypes,
                ComputedMetrics = computedMetricValueTypes,
                Algorithm = (TreeAlgorithmContract)Enum.Parse(typeof(TreeAlgorithmContract), algorithm),
                ServiceInstance = ManagementServiceClient.GetServiceInstance(serviceInstanceId)
            };
            var result = ManagementServiceClient.SaveTreeConfiguration(treeConfigurationContract);

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public JsonResult GetIntervals(int id, DateTime? dateFrom, DateTime? dateTo, bool last)
        {
            IntervalFilterContract intervalFilter = new IntervalFilterContract()
            {
                Id = id,
                DateFrom = dateFrom,
                DateTo = dateTo,
                Count = 100,
                Last = last
            };
            var intervals = ManagementServiceClient.GetIntervals(intervalFilter);
            return Json(intervals, JsonRequestBehavior.AllowGet);
        }

      

        /// <summary>
        /// Carries no verb attribute, so it answers both GET and POST.
        /// </summary>
        public JsonResult GetLatestNotifications(int serviceInstanceId)
        {
            LatestNotificationsContract notifications = ManagementServiceClient.GetLatestNotifications(serviceInstanceId);
            return Json(notifications, JsonRequestBehavior.AllowGet);
        }
    }
}
