// Stand-in for the Owin startup bits of ASP.NET SignalR 2 (not usable here), written for IXREMEX from its callers:
// [assembly: OwinStartup(typeof(Startup))] and Startup.Configuration(IAppBuilder app) { app.MapSignalR(); }.
// The startup class is found and run by SignalRModule, the way the Owin System.Web host would.
using System;
using System.Collections.Generic;
using Microsoft.AspNet.SignalR;

namespace Microsoft.Owin
{
    /// <summary>Names the class whose Configuration(IAppBuilder) method sets the application up.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType) : this(startupType, "Configuration") { }

        public OwinStartupAttribute(Type startupType, string methodName)
        {
            StartupType = startupType ?? throw new ArgumentNullException(nameof(startupType));
            MethodName = string.IsNullOrEmpty(methodName) ? "Configuration" : methodName;
        }

        public Type StartupType { get; }

        public string MethodName { get; }
    }
}

namespace Owin
{
    /// <summary>What a startup class is given to configure the application.</summary>
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    public static class OwinExtensions
    {
        /// <summary>Serves the hubs of the site's assemblies at /signalr.</summary>
        public static IAppBuilder MapSignalR(this IAppBuilder builder) => builder.MapSignalR("/signalr");

        /// <summary>Serves the hubs of the site's assemblies at the given application-relative path.</summary>
        public static IAppBuilder MapSignalR(this IAppBuilder builder, string path)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            SignalRHost.Map(path);
            return builder;
        }
    }

    internal sealed class AppBuilder : IAppBuilder
    {
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.Ordinal);
    }
}
