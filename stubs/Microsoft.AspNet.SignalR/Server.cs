// Stand-in for the ASP.NET SignalR 2 server and its System.Web host, written for IXREMEX from its callers and the
// SignalR 2 protocol: a module that runs the Owin startup and hands ~/signalr/* to an asynchronous handler serving
// negotiate, connect/reconnect/poll (long polling only), start, send, ping and abort; a message queue per connection.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using Microsoft.Owin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Owin;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>Registered in Web.config, under system.web/httpModules and system.webServer/modules.</summary>
    public sealed class SignalRModule : IHttpModule
    {
        internal static bool Mapped;
        internal static readonly Dictionary<string, Type> Hubs;

        static SignalRModule()
        {
            var site = BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == typeof(Hub).Assembly.GetName().Name)).ToList();
            var startup = site.Select(a => a.GetCustomAttribute<OwinStartupAttribute>()).FirstOrDefault(s => s != null)?.StartupType;
            startup?.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup), new object[] { new AppBuilder() });
            Hubs = site.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(Hub)) && !t.IsAbstract)
                .ToDictionary(Hub.NameOf, StringComparer.OrdinalIgnoreCase);
            // Mono holds a pool thread for every request in flight, long polls too, and adds threads slowly past the minimum.
            ThreadPool.GetMinThreads(out var workers, out var io);
            if (Mapped && workers < 250) ThreadPool.SetMinThreads(250, io);
        }

        public void Init(HttpApplication application)
        {
            application.PostResolveRequestCache += (sender, e) =>
            {
                var context = ((HttpApplication)sender).Context;
                var path = context.Request.AppRelativeCurrentExecutionFilePath;
                if (Mapped && path.StartsWith("~/signalr/", StringComparison.OrdinalIgnoreCase))
                    context.RemapHandler(new SignalRHandler(path.Substring(10).TrimEnd('/').ToLowerInvariant()));
            };
        }

        public void Dispose()
        {
        }
    }

    internal sealed class SignalRHandler : IHttpAsyncHandler
    {
        private readonly string _command;

        public SignalRHandler(string command)
        {
            _command = command;
        }

        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context) => BeginProcessRequest(context, null, null).AsyncWaitHandle.WaitOne();

        public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback callback, object state)
        {
            var request = new Request(context, state);
            try
            {
                Serve(request, request.Params);
            }
            catch (Exception e)
            {
                request.End("SignalR: " + e.Message, 500);
            }
            // Mono waits for the callback even when the request ended at once
            if (callback != null) request.Completion.Task.ContinueWith(t => callback(t));
            return request.Completion.Task;
        }

        public void EndProcessRequest(IAsyncResult result)
        {
        }

        private void Serve(Request request, NameValueCollection p)
        {
            var id = p["connectionToken"];
            var hubs = new HashSet<string>(JArray.Parse(p["connectionData"] ?? "[]").Select(h => (string)(h["name"] ?? h["Name"])),
                StringComparer.OrdinalIgnoreCase);
            switch (_command)
            {
                case "negotiate":
                    id = Guid.NewGuid().ToString();
                    // Negotiate always sets TryWebSockets to false, and connect below accepts only
                    // longPolling. SignalR 2 also serves webSockets, serverSentEvents and
                    // foreverFrame.
                    request.End(JsonConvert.SerializeObject(new
                    {
                        Url = HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/signalr",
                        ConnectionToken = id,
                        ConnectionId = id,
                        DisconnectTimeout = Connections.DisconnectTimeout,
                        ConnectionTimeout = Connections.PollTimeout,
                        TryWebSockets = false,
                        ProtocolVersion = p["clientProtocol"] ?? "1.5",
                        TransportConnectTimeout = 5.0,
                        LongPollDelay = 0.0,
                    }));
                    break;
                case "connect":
                    // the clients try other transports first and fall back to long polling
                    if (p["transport"] == "longPolling") Connections.Connect(id, hubs, request);
                    else request.End("Protocol error: Unknown transport.", 400);
                    break;
                case "reconnect":
                case "poll":
                    Connections.Poll(id, hubs, p["messageId"], request);
                    break;
                case "start":
                    request.End("{\"Response\":\"started\"}");
                    break;
                case "ping":
                    request.End("{\"Response\":\"pong\"}");
                    break;
                case "send":
                    request.End(Invoke(JObject.Parse(p["data"])));
                    break;
                case "abort":
                    Connections.Abort(id);
                    request.End("");
                    break;
                default:
                    request.End("Not found.", 404);
                    break;
            }
        }

        /// <summary>Runs the hub method of {"H":hub,"M":method,"A":[args],"I":id} on a new hub; answers {"I":id,"R":result} or an "E".</summary>
        private static string Invoke(JObject call)
        {
            var args = (JArray)call["A"];
            object result = null;
            string error = null;
            try
            {
                var hub = SignalRModule.Hubs[(string)call["H"]];
                var method = hub.GetMethods().First(m => m.DeclaringType != typeof(object) && m.GetParameters().Length == args.Count
                    && string.Equals(m.Name, (string)call["M"], StringComparison.OrdinalIgnoreCase));
                var values = method.GetParameters().Select((q, i) => args[i].ToObject(q.ParameterType)).ToArray();
                // The hub is created bare, with no Context, Clients or Groups set, unlike SignalR,
                // which fills these in before it calls a hub method.
                result = method.Invoke(Activator.CreateInstance(hub), values);
            }
            catch (Exception e)
            {
                error = "There was an error invoking Hub method '" + call["H"] + "." + call["M"] + "'.";
                Console.Error.WriteLine("SignalR: " + error + " " + e);
            }
            return JsonConvert.SerializeObject(new { I = (string)call["I"], R = result, E = error },
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }

    /// <summary>A request in flight, ended (its response written, the host told) once.</summary>
    internal sealed class Request
    {
        private readonly HttpContext _context;
        private int _ended;
        public readonly TaskCompletionSource<object> Completion;
        public readonly NameValueCollection Params;

        public Request(HttpContext context, object state)
        {
            _context = context;
            Completion = new TaskCompletionSource<object>(state);
            var query = context.Request.Unvalidated.QueryString;
            // read by hand: the .NET client posts its fields with no Content-Type, which Request.Form ignores
            var input = context.Request.InputStream;
            if (input.CanSeek) input.Position = 0;
            using (var reader = new StreamReader(input, Encoding.UTF8, false, 4096, true))
                Params = HttpUtility.ParseQueryString(reader.ReadToEnd());
            Params.Add(query);
        }

        public void End(string body, int status = 200)
        {
            if (Interlocked.Exchange(ref _ended, 1) == 1) return;
            try
            {
                var response = _context.Response;
                response.StatusCode = status;
                response.ContentType = "application/json; charset=UTF-8";
                response.AppendHeader("Cache-Control", "no-cache");
                response.Write(body);
            }
            catch (Exception)
            {
                // the client has gone
            }
            Completion.SetResult(null);
        }
    }

    /// <summary>The connections, with the messages each client has not confirmed by the cursor of its next poll.</summary>
    internal static class Connections
    {
        public const double PollTimeout = 110, DisconnectTimeout = 30;

        private sealed class Connection
        {
            public HashSet<string> Hubs;
            public readonly List<KeyValuePair<long, string>> Queue = new List<KeyValuePair<long, string>>();
            public long Cursor = _ids;
            public Request Poll;
            public DateTime Deadline, LastSeen;

            public string Response(bool initialize = false) => "{\"C\":\"" + Cursor + (initialize ? "\",\"S\":1" : "\"")
                + ",\"M\":[" + string.Join(",", Queue.Select(m => m.Value)) + "]}";

            /// <summary>Ends the held poll, if any, with what is queued.</summary>
            public void Answer()
            {
                Poll?.End(Response());
                Poll = null;
                LastSeen = DateTime.UtcNow;
            }
        }

        private static readonly Dictionary<string, Connection> All = new Dictionary<string, Connection>();
        // message ids go on from run to run, so that a cursor from an earlier run skips no new message
        private static long _ids = DateTime.UtcNow.Ticks;
        private static readonly Timer Sweeper = new Timer(_ => Sweep(), null, 1000, 1000);

        private static Connection Get(string id, HashSet<string> hubs)
        {
            // Creating a connection here only records it. SignalR would also call OnConnected on
            // the hub, and OnDisconnected on abort or timeout, but this stub calls neither
            // anywhere.
            if (!All.TryGetValue(id, out var connection)) All[id] = connection = new Connection { Hubs = hubs };
            if (hubs.Count > 0) connection.Hubs = hubs;
            connection.LastSeen = DateTime.UtcNow;
            return connection;
        }

        public static void Connect(string id, HashSet<string> hubs, Request request)
        {
            lock (All)
            {
                var connection = Get(id, hubs);
                connection.Queue.Clear();
                request.End(connection.Response(true));
            }
        }

        /// <summary>Answers at once when messages after the cursor are queued, else holds the request.</summary>
        public static void Poll(string id, HashSet<string> hubs, string cursor, Request request)
        {
            lock (All)
            {
                var connection = Get(id, hubs);
                long.TryParse(cursor, out var seen);
                connection.Queue.RemoveAll(m => m.Key <= seen);
                connection.Answer();
                if (connection.Queue.Count > 0)
                {
                    request.End(connection.Response());
                    return;
                }
                connection.Poll = request;
                connection.Deadline = DateTime.UtcNow.AddSeconds(PollTimeout);
            }
        }

        public static void Send(string hub, string message)
        {
            lock (All)
                foreach (var connection in All.Values.Where(c => c.Hubs.Contains(hub)))
                {
                    connection.Queue.Add(new KeyValuePair<long, string>(connection.Cursor = ++_ids, message));
                    connection.Answer();
                }
        }

        public static void Abort(string id)
        {
            lock (All)
                if (All.TryGetValue(id, out var connection))
                {
                    All.Remove(id);
                    connection.Answer();
                }
        }

        /// <summary>Ends polls held too long and drops connections idle past the disconnect timeout.</summary>
        private static void Sweep()
        {
            var now = DateTime.UtcNow;
            lock (All)
                foreach (var item in All.ToList())
                {
                    if (item.Value.Poll != null && item.Value.Deadline <= now) item.Value.Answer();
                    else if (item.Value.Poll == null && (now - item.Value.LastSeen).TotalSeconds > DisconnectTimeout) All.Remove(item.Key);
                }
        }
    }
}
