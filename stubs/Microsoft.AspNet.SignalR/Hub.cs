// Stand-in for the ASP.NET SignalR 2 server (not usable here), written for IXREMEX from its callers:
// the hub base class, [HubName], and GlobalHost.ConnectionManager.GetHubContext<T>().Clients.All.method(args).
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;

namespace Microsoft.AspNet.SignalR.Hubs
{
    /// <summary>The name clients use for a hub; the class name when absent.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            if (string.IsNullOrEmpty(hubName)) throw new ArgumentNullException(nameof(hubName));
            HubName = hubName;
        }

        public string HubName { get; }
    }

    /// <summary>Reaches the clients connected to one hub.</summary>
    public interface IHubConnectionContext<T>
    {
        /// <summary>Every client connected to the hub.</summary>
        T All { get; }

        T AllExcept(params string[] excludeConnectionIds);

        T Client(string connectionId);
    }

    /// <summary>Reaches clients from inside a hub method invoked by a client.</summary>
    public interface IHubCallerConnectionContext<T> : IHubConnectionContext<T>
    {
        T Caller { get; }

        T Others { get; }
    }

    /// <summary>Where a hub method invocation comes from.</summary>
    public class HubCallerContext
    {
        public HubCallerContext(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; }
    }
}

namespace Microsoft.AspNet.SignalR
{
    /// <summary>A class whose public methods clients invoke; found by reflection in the site's assemblies.</summary>
    public abstract class Hub : IDisposable
    {
        /// <summary>Set while a client invocation runs; null on a hub created by page code.</summary>
        public HubCallerContext Context { get; set; }

        /// <summary>Set while a client invocation runs; null on a hub created by page code.</summary>
        public IHubCallerConnectionContext<dynamic> Clients { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        internal static string NameOf(Type hubType)
        {
            var attribute = (HubNameAttribute)Attribute.GetCustomAttribute(hubType, typeof(HubNameAttribute), false);
            return attribute != null ? attribute.HubName : hubType.Name;
        }
    }

    /// <summary>Reaches the clients of a hub from any code, inside a request or not.</summary>
    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;

        IHubContext GetHubContext(string hubName);
    }

    /// <summary>Timeouts told to clients and used by the server; set them before the first connection.</summary>
    public sealed class HubConfiguration
    {
        /// <summary>How long a long poll is held open when there is nothing to send (keep it below the proxy's read timeout).</summary>
        public TimeSpan ConnectionTimeout { get; set; } = TimeSpan.FromSeconds(110);

        /// <summary>How long a connection is kept, with its queued messages, after its last request ended.</summary>
        public TimeSpan DisconnectTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Keep-alive interval advertised to clients (null: none).</summary>
        public TimeSpan? KeepAlive { get; set; } = TimeSpan.FromSeconds(10);
    }

    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new HubConnectionManager();

        public static HubConfiguration Configuration { get; } = new HubConfiguration();
    }

    internal sealed class HubConnectionManager : IConnectionManager
    {
        public IHubContext GetHubContext<T>() where T : Hub => new HubContext(Hub.NameOf(typeof(T)));

        public IHubContext GetHubContext(string hubName)
        {
            if (string.IsNullOrEmpty(hubName)) throw new ArgumentNullException(nameof(hubName));
            var type = HubRegistry.Find(hubName);
            return new HubContext(type != null ? Hub.NameOf(type) : hubName);
        }
    }

    internal sealed class HubContext : IHubContext
    {
        public HubContext(string hubName)
        {
            Clients = new HubClients(hubName, null);
        }

        public IHubConnectionContext<dynamic> Clients { get; }
    }

    /// <summary>Client selections for one hub; callerId is set for invocations coming from a client.
    /// (object here is dynamic to callers: the interfaces are used as IHubCallerConnectionContext&lt;dynamic&gt;.)</summary>
    internal sealed class HubClients : IHubCallerConnectionContext<object>
    {
        private readonly string _hubName;
        private readonly string _callerId;

        public HubClients(string hubName, string callerId)
        {
            _hubName = hubName;
            _callerId = callerId;
        }

        public object All => new ClientProxy(_hubName, id => true);

        public object Caller => new ClientProxy(_hubName, id => id == _callerId);

        public object Others => new ClientProxy(_hubName, id => id != _callerId);

        public object AllExcept(params string[] excludeConnectionIds)
        {
            var excluded = new HashSet<string>(excludeConnectionIds ?? new string[0], StringComparer.Ordinal);
            return new ClientProxy(_hubName, id => !excluded.Contains(id));
        }

        public object Client(string connectionId) => new ClientProxy(_hubName, id => id == connectionId);
    }

    /// <summary>Any method called on it is sent as a hub message to the selected clients of the hub.</summary>
    internal sealed class ClientProxy : DynamicObject
    {
        private readonly string _hubName;
        private readonly Func<string, bool> _selects;

        public ClientProxy(string hubName, Func<string, bool> selects)
        {
            _hubName = hubName;
            _selects = selects;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            ConnectionStore.Send(_hubName, _selects, Json.HubMessage(_hubName, binder.Name, args));
            result = Task.FromResult<object>(null);
            return true;
        }
    }

    /// <summary>The hub classes of the loaded site assemblies, by case-insensitive name.</summary>
    internal static class HubRegistry
    {
        private static readonly object Sync = new object();
        private static Dictionary<string, Type> _hubs;

        public static IDictionary<string, Type> All
        {
            get
            {
                lock (Sync)
                {
                    if (_hubs == null)
                    {
                        var hubs = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                        foreach (var type in SiteAssemblies.Types())
                        {
                            if (type.IsClass && !type.IsAbstract && type.IsPublic && typeof(Hub).IsAssignableFrom(type))
                                hubs[Hub.NameOf(type)] = type;
                        }
                        _hubs = hubs;
                    }
                    return _hubs;
                }
            }
        }

        public static Type Find(string name) => name != null && All.TryGetValue(name, out var type) ? type : null;

        /// <summary>The methods clients may invoke: public instance methods of the hub class and its bases below Hub.</summary>
        public static IEnumerable<MethodInfo> Methods(Type hubType) =>
            hubType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition
                    && m.DeclaringType != typeof(Hub) && m.DeclaringType != typeof(object)
                    && typeof(Hub).IsAssignableFrom(m.DeclaringType));
    }
}
