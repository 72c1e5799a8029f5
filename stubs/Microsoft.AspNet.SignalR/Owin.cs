// Stand-in for the Owin startup bits of SignalR 2, written for IXREMEX from its callers:
// [assembly: OwinStartup(typeof(Startup))] and app.MapSignalR(); SignalRModule runs the startup class.
using System;

namespace Microsoft.Owin
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; }
    }
}

namespace Owin
{
    public interface IAppBuilder
    {
    }

    internal sealed class AppBuilder : IAppBuilder
    {
    }

    public static class OwinExtensions
    {
        /// <summary>Serves the site's hubs at ~/signalr.</summary>
        public static IAppBuilder MapSignalR(this IAppBuilder builder)
        {
            Microsoft.AspNet.SignalR.SignalRModule.Mapped = true;
            return builder;
        }
    }
}
