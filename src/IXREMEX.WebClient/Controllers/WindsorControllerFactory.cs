using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Castle.MicroKernel;

namespace IXREMEX.WebClient.Controllers
{
	/// <summary>
	/// Windsor Controller Factory.
	/// </summary>
    public class WindsorControllerFactory : DefaultControllerFactory
    {
		/// <summary>
		/// Holds the <see cref="IKernel"/>
		/// </summary>
        private readonly IKernel m_kernel;

		/// <summary>
		/// Initializes new instance of <see cref="WindsorControllerFactory"/>
		/// </summary>
		/// <param name="kernel"><see cref="IKernel"/></param>
        public WindsorControllerFactory(IKernel kernel)
        {
            m_kernel = kernel;
        }

		/// <summary>
		/// See <see cref="IControllerFactory.ReleaseController"/>.
		/// </summary>
		/// <param name="controller">Reference to <see cref="IController"/> instance.</param>
        public override void ReleaseController(IController controller)
        {
            // Controllers come from the kernel, so they are handed back to it rather than to the
            // base factory; otherwise the kernel keeps any instance it tracks.
            m_kernel.ReleaseComponent(controller);
        }

		/// <summary>
		/// See <see cref="DefaultControllerFactory.GetControllerInstance"/>.
		/// </summary>
		/// <param name="requestContext">Reference to <see cref="RequestContext"/>.</param>
		/// <param name="controllerType">Reference to type of <see cref="IController"/>.</param>
		/// <exception cref="HttpException">Throws if <paramref name="controllerType"/> is <c>null</c>.</exception>
		/// <returns><see cref="IController"/> instance.</returns>
        protected override IController GetControllerInstance(RequestContext requestContext, Type controllerType)
        {
            // A null type means no controller matched the request path, so this answers 404
            // instead of letting the kernel fail on a null type.
            if (controllerType == null)
            {
                throw new HttpException(404,
                    String.Format("The controller for path '{0}' could not be found.", requestContext.HttpContext.Request.Path));
            }

            // The cast only holds if the resolved component implements IController.
            return (IController)m_kernel.Resolve(controllerType);
        }
    }
}
