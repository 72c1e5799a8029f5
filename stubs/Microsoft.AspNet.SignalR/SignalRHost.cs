// Stand-in for the ASP.NET SignalR 2 server and its Owin System.Web host (not usable here), written for IXREMEX
// from its callers: runs the [assembly: OwinStartup] class once, remembers the path MapSignalR() maps,
// and finds the site's assemblies for hubs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web.Compilation;
using System.Web.Configuration;
using Microsoft.Owin;
using Owin;

namespace Microsoft.AspNet.SignalR
{
    internal static class SignalRHost
    {
        private static readonly object Sync = new object();
        private static volatile bool _started;
        private static volatile string _path;

        /// <summary>The mapped application-relative path ("/signalr"), or null when MapSignalR was not called.</summary>
        public static string Path => _path;

        public static void Map(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));
            path = "/" + path.Trim().Trim('/');
            if (path == "/") throw new ArgumentException("SignalR cannot be mapped at the application root.", nameof(path));
            _path = path;
        }

        /// <summary>Runs the Owin startup class once per application, like the Owin host does at start.</summary>
        public static void EnsureStarted()
        {
            if (_started) return;
            lock (Sync)
            {
                if (_started) return;
                if (!string.Equals(WebConfigurationManager.AppSettings["owin:AutomaticAppStartup"], "false", StringComparison.OrdinalIgnoreCase))
                    RunStartup();
                if (_path != null) ReserveThreads();
                _started = true;
            }
        }

        /// <summary>
        /// Mono's HttpRuntime keeps a pool thread waiting for every request in flight, held long polls included, and the
        /// pool adds threads slowly past its minimum: keep the minimum above the number of clients polling at once, else
        /// every other request of the site waits for a free thread. (appSetting SignalR:MinWorkerThreads, default 250.)
        /// </summary>
        private static void ReserveThreads()
        {
            if (!int.TryParse(WebConfigurationManager.AppSettings["SignalR:MinWorkerThreads"], out var wanted)) wanted = 250;
            ThreadPool.GetMinThreads(out var workers, out var io);
            ThreadPool.GetMaxThreads(out var maxWorkers, out _);
            wanted = Math.Min(wanted, maxWorkers);
            if (workers < wanted) ThreadPool.SetMinThreads(wanted, io);
        }

        private static void RunStartup()
        {
            var attribute = SiteAssemblies.All()
                .SelectMany(a => SafeAttributes(a))
                .FirstOrDefault();
            if (attribute == null) return;

            var type = attribute.StartupType;
            var method = type.GetMethod(attribute.MethodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static,
                null, new[] { typeof(IAppBuilder) }, null);
            if (method == null)
                throw new MissingMethodException(type.FullName, attribute.MethodName + "(IAppBuilder)");
            var instance = method.IsStatic ? null : Activator.CreateInstance(type);
            try
            {
                method.Invoke(instance, new object[] { new AppBuilder() });
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw new InvalidOperationException("The Owin startup class " + type.FullName + " failed: " + e.InnerException.Message, e.InnerException);
            }
        }

        private static IEnumerable<OwinStartupAttribute> SafeAttributes(Assembly assembly)
        {
            try
            {
                return assembly.GetCustomAttributes(typeof(OwinStartupAttribute), false).Cast<OwinStartupAttribute>().ToArray();
            }
            catch (Exception)
            {
                return new OwinStartupAttribute[0];
            }
        }
    }

    /// <summary>The application's assemblies that reference this one (the only ones that can hold hubs or a startup attribute).</summary>
    internal static class SiteAssemblies
    {
        public static IEnumerable<Assembly> All()
        {
            var own = typeof(SiteAssemblies).Assembly;
            var seen = new HashSet<Assembly>();
            var found = new List<Assembly>();
            var candidates = new List<Assembly>();
            try
            {
                foreach (var item in BuildManager.GetReferencedAssemblies())
                    if (item is Assembly assembly) candidates.Add(assembly);
            }
            catch (Exception)
            {
                // Not hosted by ASP.NET: the loaded assemblies are all there is.
            }
            candidates.AddRange(AppDomain.CurrentDomain.GetAssemblies());

            foreach (var assembly in candidates)
            {
                if (assembly == own || assembly.IsDynamic || !seen.Add(assembly)) continue;
                bool references;
                try
                {
                    references = assembly.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name);
                }
                catch (Exception)
                {
                    references = false;
                }
                if (references) found.Add(assembly);
            }
            return found;
        }

        public static IEnumerable<Type> Types()
        {
            foreach (var assembly in All())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types) yield return type;
            }
        }
    }
}
