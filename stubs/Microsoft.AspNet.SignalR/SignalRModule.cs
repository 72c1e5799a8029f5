// Stand-in for the ASP.NET SignalR 2 server and its Owin System.Web host (not usable here), written for IXREMEX
// from its callers: an HTTP module that runs the Owin startup class and takes every request under the path
// MapSignalR() mapped, handing it to an asynchronous handler so that held long polls use no thread.
using System;
using System.Web;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>
    /// Register in Web.config, under system.web/httpModules and system.webServer/modules:
    /// &lt;add name="SignalR" type="Microsoft.AspNet.SignalR.SignalRModule, Microsoft.AspNet.SignalR" /&gt;
    /// </summary>
    public sealed class SignalRModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            SignalRHost.EnsureStarted();
            application.PostResolveRequestCache += OnPostResolveRequestCache;
        }

        public void Dispose() { }

        private static void OnPostResolveRequestCache(object sender, EventArgs e)
        {
            var context = ((HttpApplication)sender).Context;
            var command = Command(context.Request.AppRelativeCurrentExecutionFilePath);
            if (command != null) context.RemapHandler(new SignalRHandler(command));
        }

        /// <summary>The part of an application-relative path ("~/signalr/poll") after the mapped path, or null.</summary>
        internal static string Command(string appRelativePath)
        {
            var mapped = SignalRHost.Path;
            if (mapped == null || appRelativePath == null || !appRelativePath.StartsWith("~", StringComparison.Ordinal)) return null;
            var path = appRelativePath.Substring(1);
            if (string.Equals(path, mapped, StringComparison.OrdinalIgnoreCase)) return "";
            if (path.Length > mapped.Length && path[mapped.Length] == '/' && path.StartsWith(mapped, StringComparison.OrdinalIgnoreCase))
                return path.Substring(mapped.Length + 1).TrimEnd('/');
            return null;
        }
    }
}
