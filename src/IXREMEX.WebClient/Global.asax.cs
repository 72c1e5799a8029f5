using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using IXREMEX.WebClient.Controllers;

namespace IXREMEX.WebClient
{
	/// <summary>
	/// The web application: routes and the controllers' container.
	/// </summary>
    public class MvcApplication : HttpApplication
    {
		/// <summary>
		/// Registers the routes of the site.
		/// </summary>
		/// <param name="routes">Reference to <see cref="RouteCollection"/>.</param>
        public static void RegisterRoutes(RouteCollection routes)
        {
            // This must come before the default route. Otherwise .axd handler requests would be
            // matched as controller and action.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            // A bare "/" resolves to WebController.Dashboard.
            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "Web", action = "Dashboard", id = UrlParameter.Optional });
        }

		/// <summary>
		/// Builds the container holding every controller of the site.
		/// </summary>
		/// <returns><see cref="IWindsorContainer"/>.</returns>
        public static IWindsorContainer BuildContainer()
        {
            var container = new WindsorContainer();
            // Controllers are transient because an MVC controller instance may serve only a single
            // request.
            container.Register(Classes.FromAssemblyContaining<MvcApplication>().BasedOn<IController>().LifestyleTransient());
            return container;
        }

        protected void Application_Start()
        {
            RegisterRoutes(RouteTable.Routes);
            ControllerBuilder.Current.SetControllerFactory(new WindsorControllerFactory(BuildContainer().Kernel));
        }
    }
}
