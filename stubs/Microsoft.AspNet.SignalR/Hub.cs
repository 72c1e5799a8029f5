// Stand-in for the ASP.NET SignalR 2 server API, written for IXREMEX from its callers: Hub, [HubName]
// and GlobalHost.ConnectionManager.GetHubContext<T>().Clients.All.method(args).
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            HubName = hubName;
        }

        public string HubName { get; }
    }

    public interface IHubConnectionContext<T>
    {
        T All { get; }
    }
}

namespace Microsoft.AspNet.SignalR
{
    /// <summary>Clients invoke the public methods of its subclasses by name (send).</summary>
    public abstract class Hub
    {
        internal static string NameOf(Type type) =>
            ((HubNameAttribute)Attribute.GetCustomAttribute(type, typeof(HubNameAttribute)))?.HubName ?? type.Name;
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new HubContext(null);
    }

    /// <summary>Clients.All of a hub: a method called on it is sent to every client of the hub.</summary>
    internal sealed class HubContext : DynamicObject, IConnectionManager, IHubContext, IHubConnectionContext<object>
    {
        private readonly string _hub;

        public HubContext(string hub)
        {
            _hub = hub;
        }

        public IHubContext GetHubContext<T>() where T : Hub => new HubContext(Hub.NameOf(typeof(T)));

        public IHubConnectionContext<dynamic> Clients => this;

        public object All => this;

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            Connections.Send(_hub, JsonConvert.SerializeObject(new { H = _hub, M = binder.Name, A = args }));
            result = Task.FromResult<object>(null);
            return true;
        }
    }
}
