using Microsoft.Owin;
using Owin;

[assembly: OwinStartup(typeof(IXREMEX.WebClient.Startup))]
namespace IXREMEX.WebClient
{
	/// <summary>
	/// Start up class for openin web connections.
	/// </summary>
    public class Startup
    {
		/// <summary>
		/// Performs OWIN configuration.
		/// </summary>
		/// <param name="app">Reference to <see cref="IAppBuilder"/>.</param>
        public void Configuration(IAppBuilder app)
        {
            // Maps SignalR hubs at the default /signalr path; without it hub clients cannot
            // connect.
            app.MapSignalR();
        }
    }
}
