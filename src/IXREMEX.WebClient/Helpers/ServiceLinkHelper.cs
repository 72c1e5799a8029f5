using System.Web.Mvc;
using System.Web.Mvc.Html;
using IXREMEX.ManagementService.Contracts.DataContracts;

namespace IXREMEX.WebClient.Helpers
{
    public static class ServiceLinkHelper
    {
        /// <summary>
        /// A link to the service's page, named "(no name)" when the service has no name.
        /// </summary>
        public static MvcHtmlString ServiceLink(this HtmlHelper html, ServiceContract service)
        {
            // ActionLink throws ArgumentException on empty link text, so an unnamed service needs
            // the fallback text.
            return html.ActionLink(string.IsNullOrEmpty(service.Name) ? "(no name)" : service.Name, "Service", "Web", new { id = service.Id }, null);
        }
    }
}
