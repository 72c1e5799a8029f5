/*
 * MVC page actions for the navigation bar, dashboard, service and service-instance pages. Each
 * action fetches what its page needs from the static ManagementServiceClient, fills a view model,
 * and renders a named view or the _Navbar partial.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using IXREMEX.WebClient.Communication;
using IXREMEX.WebClient.Models;

namespace IXREMEX.WebClient.Controllers
{
	public class WebController : Controller
    {
		public ActionResult NavigationBar()
		{
			var model = new NavigationBarModel {Services = ManagementServiceClient.GetServices()};
			return PartialView("_Navbar", model);
		}

		public ActionResult Dashboard()
		{
			 var model = new DashboardModel() { Services = ManagementServiceClient.GetServices() };
			 return View("Dashboard", model);
		}

		/// <summary>
		/// Without an id, the action calls Dashboard directly, so the Dashboard view renders under
		/// this action's URL.
		/// </summary>
		public ActionResult Service(int? id)
		{
			if(id.HasValue)
			{
				var service = ManagementServiceClient.GetService(id.Value);
				var serviceInstances = ManagementServiceClient.GetServiceInstances(id.Value);
				var metrics = ManagementServiceClient.GetServiceMetrics(id.Value);
				var model = new ServiceModel {Service = service, ServiceInstances = serviceInstances, Metrics = metrics};
				return View("Service", model);
			}
			else
			{
				return Dashboard();
			}
		}

		public ActionResult ServiceIntance(int id)
		{
			// The instance is loaded first because its ServiceId is needed to load the parent
			// service.
			var serviceInstance = ManagementServiceClient.GetServiceInstance(id);
			var service = ManagementServiceClient.GetService(serviceInstance.ServiceId);
			var metrics = ManagementServiceClient.GetServiceInstanceMetrics(id);
			// Hardware configuration is looked up by the instance id, not the service id.
			var hwConfig = ManagementServiceClient.GetHardwareConfiguration(id);
			var model = new ServiceInstanceModel { Service = service, ServiceInstance = serviceInstance, Metrics = metrics, HardwareConfiguration = hwConfig};
			return View("ServiceInstance", model);
		}

		public ActionResult NewService()
		{
			// Renders an empty model without calling the management service.
			var model = new NewServiceModel();
			return View("NewService", model);
		}

		public ActionResult ServiceConfiguration(int id)
		{
			var service = ManagementServiceClient.GetService(id);
			var model = new ServiceConfigurationModel {Service = service};
			return View("ServiceConfiguration", model);
		}

		public ActionResult ServiceInstanceConfiguration(int id)
		{
			// Like ServiceIntance, this reaches the parent service through the instance's
			// ServiceId.
			var serviceInstance = ManagementServiceClient.GetServiceInstance(id);
			var service= ManagementServiceClient.GetService(serviceInstance.ServiceId);
			var model = new ServiceInstanceConfigurationModel {ServiceInstance = serviceInstance,Service = service};
			return View("ServiceInstanceConfiguration", model);
		}
    }
}
