/*
 * Renders the alarm dashboards and the decision-tree configuration form for one service instance.
 * Most actions load the instance by id first, then use its ServiceId to load the parent service.
 * TreeConfiguration builds an unticked checkbox list from every value of two enums. Submit reads
 * that list back and saves the ticked entries through ManagementServiceClient, or shows the form
 * again with a notification when no metric type is ticked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.WebClient.Communication;
using IXREMEX.WebClient.Models;
using IXREMEX.WebClient.Models.TreeConfiguration;


namespace IXREMEX.WebClient.Controllers.Alarm
{
    public class AlarmWebController : Controller
    {
        private readonly NotificationService _notificationService;

        public AlarmWebController()
        {
            // Each controller instance gets its own NotificationService, and Submit is the only
            // action that uses it.
            _notificationService = new NotificationService();
        }

        public ActionResult Dashboard()
        {
            return View("AlarmDashboard");
        }

        public ActionResult Tree(int id)
        {
            var serviceInstance = ManagementServiceClient.GetServiceInstance(id);
            var service = ManagementServiceClient.GetService(serviceInstance.ServiceId);
            var decisionTree = ManagementServiceClient.GetTree(id);


            TreeModel model = new TreeModel
            {
                ServiceInstance = serviceInstance,
                Service = service,
                Root = decisionTree
            };

            // Get returns default, here null, when the response body is empty; the model then
            // keeps its default TreeConfiguration.
            if (decisionTree != null)
                model.TreeConfiguration = decisionTree.Tree.Configuration;

           
            return View("TreeDashboard", model);
        }

        public ActionResult Notifications(int id)
        {
            var serviceInstance = ManagementServiceClient.GetServiceInstance(id);
            var service = ManagementServiceClient.GetService(serviceInstance.ServiceId);
            var notifications = ManagementServiceClient.GetLatestNotifications(id);
            NotificationsModel model = new NotificationsModel
            {
                ServiceInstance = serviceInstance,
                Service = service,
                Notifications = notifications.Notifications
            };
            return View("NotificationsDashboard", model);
        }

        public ActionResult Service(int id)
        {
            var serviceInstance = ManagementServiceClient.GetServiceInstance(id);
            var service = ManagementServiceClient.GetService(serviceInstance.ServiceId);
            var notifications = ManagementServiceClient.GetLatestNotifications(id);


            AlarmServiceInstanceModel model = new AlarmServiceInstanceModel
            {
                Service = service,
                ServiceInstance = serviceInstance
            };

            return View("AlarmDashboard", model);
        }

        public ActionResult TreeConfiguration(int serviceInstanceId)
        {
            TreeConfigurationEnumModel model = new TreeConfigurationEnumModel
            {
                ServiceInstance = ManagementServiceClient.GetServiceInstance(serviceInstanceId),
                MetricValueTypes = new List<MetricDataTypeEnumModel>(),
                ComputedMetricValueTypes = new List<ComputedMetricDataTypeEnumModel>()
            };

            // Adds one unticked entry per enum member so the view can draw a checkbox for each.
            // Enum.GetValues returns them in order of underlying value.
            foreach (TreeConfigurationMetricDataTypeContract metric in Enum.GetValues(typeof(TreeConfigurationMetricDataTypeContract)).Cast<TreeConfigurationMetricDataTypeContract>())
            {
                model.MetricValueTypes.Add(new MetricDataTypeEnumModel() { MetricDataType = metric, IsSelected = false });
            }

            foreach (ComputedMetricDataTypeContract computedMetric in Enum.GetValues(typeof(ComputedMetricDataTypeContract)).Cast<ComputedMetricDataTypeContract>())
            {
                model.ComputedMetricValueTypes.Add(new ComputedMetricDataTypeEnumModel() { ComputedMetricDataType = computedMetric, IsSelected = false });
            }
            return View("TreeConfiguration", model);
        }

        public ActionResult Submit(TreeConfigurationEnumModel model)
        {
            // Only plain metric types count here, so a form with computed metrics ticked but no
            // metric type is still rejected.
            if (model.MetricValueTypes.Where(p => p.IsSelected).Any())
            {
                TreeConfigurationContract treeConfigurationContract = new TreeConfigurationContract
                {
                    MetricTypes = new List<TreeConfigurationMetricDataTypeContract>(),
                    ComputedMetrics = new List<ComputedMetricDataTypeContract>(),
                    ServiceInstance = model.ServiceInstance,
                    Algorithm = (TreeAlgorithmContract)Convert.ToInt32(Request.Form["TreeAlgorithm"])
                };
                foreach (var metricItem in model.MetricValueTypes)
                {
                    if (metricItem.IsSelected)
                        treeConfigurationContract.MetricTypes.Add(metricItem.MetricDataType);
                }
                foreach (var computedMetricItem in model.ComputedMetricValueTypes)
                {
                    if (computedMetricItem.IsSelected)
                        treeConfigurationContract.ComputedMetrics.Add(computedMetricItem.ComputedMetricDataType);
                }
                
                // The bool returned by the save is not checked, so the dashboard is shown either
                // way.
                ManagementServiceClient.SaveTreeConfiguration(treeConfigurationContract);
                // Calls the Service action directly instead of redirecting, so AlarmDashboard
                // renders under the Submit URL and a browser refresh posts the form again.
                return Service(model.ServiceInstance.InstanceId);
            }
            _notificationService.Send("You can not save empty configuration.", "danger");
            // Returns the posted model so the user's ticks are kept. ServiceInstance is whatever
            // the form posted back and is not reloaded.
            return View("TreeConfiguration", model);
        }

        
    }
}
