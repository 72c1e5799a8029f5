// Stand-in for the ASP.NET SignalR 2 server (not usable here), written for IXREMEX from its callers and the
// SignalR 2 protocol: serves negotiate, connect/reconnect/poll (long polling), start, send, ping, abort, and hubs
// (a JavaScript proxy script) over HTTP, invoking hub methods by name.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR
{
    internal sealed class SignalRHandler : IHttpAsyncHandler
    {
        private const string LongPolling = "longPolling";
        private readonly string _command;

        public SignalRHandler(string command)
        {
            _command = command;
        }

        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var request = new PendingRequest(context, null, null);
            Dispatch(context, request);
            request.AsyncWaitHandle.WaitOne();
        }

        public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback callback, object extraData)
        {
            var request = new PendingRequest(context, callback, extraData);
            Dispatch(context, request);
            return request;
        }

        public void EndProcessRequest(IAsyncResult result) { }

        private void Dispatch(HttpContext context, PendingRequest request)
        {
            try
            {
                switch (_command.ToLowerInvariant())
                {
                    case "negotiate": Negotiate(context, request); break;
                    case "connect": Connect(context, request); break;
                    case "reconnect":
                    case "poll": Poll(context, request); break;
                    case "start": Start(context, request); break;
                    case "send": Send(context, request); break;
                    case "ping": request.Complete(200, PendingRequest.JsonType, "{\"Response\":\"pong\"}", true); break;
                    case "abort": Abort(context, request); break;
                    case "hubs":
                    case "js": request.Complete(200, "application/javascript; charset=UTF-8", HubsScript.Build(Url(context)), true); break;
                    default: request.Complete(404, PendingRequest.TextType, "Not found.", true); break;
                }
            }
            catch (ProtocolException e)
            {
                request.Complete(e.Status, PendingRequest.TextType, e.Message, true);
            }
            catch (Exception e)
            {
                Trace.TraceError("SignalR: " + _command + " failed: " + e);
                request.Complete(500, PendingRequest.TextType, "SignalR: the request failed.", true);
            }
        }

        private static void Negotiate(HttpContext context, PendingRequest request)
        {
            SubscribedHubs(context);
            var configuration = GlobalHost.Configuration;
            var id = Guid.NewGuid().ToString("D");
            var protocol = Param(context, "clientProtocol");
            request.Complete(200, PendingRequest.JsonType, Json.Object(
                Json.Member("Url", Url(context)),
                Json.Member("ConnectionToken", id),
                Json.Member("ConnectionId", id),
                Json.Member("KeepAliveTimeout", configuration.KeepAlive.HasValue ? (object)(configuration.KeepAlive.Value.TotalSeconds * 2) : null),
                Json.Member("DisconnectTimeout", configuration.DisconnectTimeout.TotalSeconds),
                Json.Member("ConnectionTimeout", configuration.ConnectionTimeout.TotalSeconds),
                Json.Member("TryWebSockets", false),
                Json.Member("ProtocolVersion", string.IsNullOrEmpty(protocol) ? "1.5" : protocol),
                Json.Member("TransportConnectTimeout", 5.0),
                Json.Member("LongPollDelay", 0.0)), true);
        }

        private static void Connect(HttpContext context, PendingRequest request)
        {
            var id = Token(context);
            var hubs = SubscribedHubs(context);
            var connection = ConnectionStore.GetOrAdd(id, hubs);
            string response;
            lock (connection.Sync) response = connection.PollResponse(long.MaxValue, true);
            request.Complete(200, PendingRequest.JsonType, response, true);
        }

        private static void Poll(HttpContext context, PendingRequest request)
        {
            var id = Token(context);
            ConnectionStore.Poll(id, SubscribedHubs(context), Param(context, "messageId"), request);
        }

        private static void Start(HttpContext context, PendingRequest request)
        {
            var id = Token(context);
            ConnectionStore.GetOrAdd(id, SubscribedHubs(context));
            request.Complete(200, PendingRequest.JsonType, "{\"Response\":\"started\"}", true);
        }

        private static void Abort(HttpContext context, PendingRequest request)
        {
            ConnectionStore.Abort(Param(context, "connectionToken"));
            request.Complete(200, PendingRequest.TextType, "", true);
        }

        private static void Send(HttpContext context, PendingRequest request)
        {
            var id = Token(context);
            var connection = ConnectionStore.GetOrAdd(id, SubscribedHubs(context));
            JObject data;
            try
            {
                data = Json.Parse(Param(context, "data") ?? "") as JObject;
            }
            catch (Exception)
            {
                data = null;
            }
            if (data == null) throw new ProtocolException(400, "Protocol error: the data is not a hub invocation.");

            var callId = (string)data["I"] ?? "0";
            var hubName = (string)data["H"];
            var methodName = (string)data["M"];
            var args = data["A"] as JArray ?? new JArray();

            void Reply(params KeyValuePair<string, object>[] members) =>
                request.Complete(200, PendingRequest.JsonType, Json.Object(new[] { Json.Member("I", callId) }.Concat(members).ToArray()), true);

            var hubType = HubRegistry.Find(hubName);
            if (hubType == null)
            {
                Reply(Json.Member("E", "'" + hubName + "' Hub could not be resolved."));
                return;
            }

            MethodInfo method = null;
            object[] values = null;
            foreach (var candidate in HubRegistry.Methods(hubType))
            {
                var parameters = candidate.GetParameters();
                if (!string.Equals(candidate.Name, methodName, StringComparison.OrdinalIgnoreCase) || parameters.Length != args.Count) continue;
                try
                {
                    values = parameters.Select((p, i) => Json.Convert(args[i], p.ParameterType)).ToArray();
                    method = candidate;
                    break;
                }
                catch (Exception)
                {
                    // The arguments do not fit this overload; try the next one.
                }
            }
            if (method == null)
            {
                Reply(Json.Member("E", "'" + methodName + "' method could not be resolved on hub '" + hubName + "' with " + args.Count + " argument(s)."));
                return;
            }

            var failure = "There was an error invoking Hub method '" + hubName + "." + method.Name + "'.";
            object result;
            Hub hub;
            try
            {
                hub = (Hub)Activator.CreateInstance(hubType);
            }
            catch (Exception e)
            {
                Trace.TraceError("SignalR: " + failure + " The hub could not be created: " + e);
                Reply(Json.Member("E", failure));
                return;
            }
            try
            {
                hub.Context = new HubCallerContext(connection.Id);
                hub.Clients = new HubClients(Hub.NameOf(hubType), connection.Id);
                result = method.Invoke(hub, values);
            }
            catch (TargetInvocationException e)
            {
                hub.Dispose();
                Trace.TraceError("SignalR: " + failure + " " + e.InnerException);
                Reply(Json.Member("E", failure));
                return;
            }

            if (result is Task task)
            {
                task.ContinueWith(t =>
                {
                    hub.Dispose();
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        Trace.TraceError("SignalR: " + failure + " " + t.Exception);
                        request.Complete(200, PendingRequest.JsonType, Json.Object(Json.Member("I", callId), Json.Member("E", failure)), false);
                        return;
                    }
                    var type = t.GetType();
                    var hasResult = type.IsGenericType && type.GetProperty("Result") != null && type.GetGenericArguments()[0].Name != "VoidTaskResult";
                    request.Complete(200, PendingRequest.JsonType, hasResult
                        ? Json.Object(Json.Member("I", callId), Json.Member("R", type.GetProperty("Result").GetValue(t)))
                        : Json.Object(Json.Member("I", callId)), false);
                }, TaskContinuationOptions.ExecuteSynchronously);
                return;
            }

            hub.Dispose();
            if (method.ReturnType == typeof(void)) Reply();
            else Reply(Json.Member("R", result));
        }

        /// <summary>The mapped path from the server root, as clients are told to use it.</summary>
        private static string Url(HttpContext context)
        {
            var root = HttpRuntime.AppDomainAppVirtualPath ?? context.Request.ApplicationPath ?? "/";
            return root.TrimEnd('/') + SignalRHost.Path;
        }

        private static string Param(HttpContext context, string name)
        {
            var value = context.Request.Unvalidated.QueryString[name];
            if (value == null && string.Equals(context.Request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase))
                value = Body(context)[name];
            return value;
        }

        /// <summary>The url-encoded fields of a POST body. Read by hand: the .NET client sends it with no Content-Type,
        /// which Request.Form ignores.</summary>
        private static NameValueCollection Body(HttpContext context)
        {
            const string key = "SignalR.Body";
            if (context.Items[key] is NameValueCollection fields) return fields;
            var input = context.Request.InputStream;
            if (input.CanSeek) input.Position = 0;
            string text;
            using (var reader = new StreamReader(input, Encoding.UTF8, false, 4096, true)) text = reader.ReadToEnd();
            fields = HttpUtility.ParseQueryString(text, Encoding.UTF8);
            context.Items[key] = fields;
            return fields;
        }

        /// <summary>The connection id carried by the connection token, for the long-polling transport.</summary>
        private static string Token(HttpContext context)
        {
            var transport = Param(context, "transport");
            if (transport != null && !string.Equals(transport, LongPolling, StringComparison.OrdinalIgnoreCase))
                throw new ProtocolException(400, "Protocol error: Unknown transport.");
            var token = Param(context, "connectionToken");
            if (string.IsNullOrEmpty(token) || token.Length > 200)
                throw new ProtocolException(400, "Protocol error: Missing connection token.");
            return token;
        }

        /// <summary>The hub names of connectionData ([{"name":"notificationservice"}]), each known to the server.</summary>
        private static ICollection<string> SubscribedHubs(HttpContext context)
        {
            var names = new List<string>();
            var data = Param(context, "connectionData");
            if (string.IsNullOrEmpty(data)) return names;
            JArray hubs;
            try
            {
                hubs = Json.Parse(data) as JArray;
            }
            catch (Exception)
            {
                hubs = null;
            }
            if (hubs == null) throw new ProtocolException(400, "Protocol error: connectionData is not a list of hubs.");
            foreach (var hub in hubs.OfType<JObject>())
            {
                var name = (string)(hub["name"] ?? hub["Name"]);
                var type = HubRegistry.Find(name);
                if (type == null) throw new ProtocolException(500, "'" + name + "' Hub could not be resolved.");
                names.Add(Hub.NameOf(type));
            }
            return names;
        }
    }

    internal sealed class ProtocolException : Exception
    {
        public ProtocolException(int status, string message) : base(message)
        {
            Status = status;
        }

        public int Status { get; }
    }

    /// <summary>One request in flight: its response is written, and the host told, exactly once.</summary>
    internal sealed class PendingRequest : IAsyncResult
    {
        public const string JsonType = "application/json; charset=UTF-8";
        public const string TextType = "text/plain; charset=UTF-8";

        private readonly HttpContext _context;
        private readonly AsyncCallback _callback;
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private int _completing;
        private volatile bool _completed;

        public PendingRequest(HttpContext context, AsyncCallback callback, object state)
        {
            _context = context;
            _callback = callback;
            AsyncState = state;
        }

        public object AsyncState { get; }

        public WaitHandle AsyncWaitHandle => _done;

        public bool CompletedSynchronously { get; private set; }

        public bool IsCompleted => _completed;

        public void Complete(int status, string contentType, string body, bool synchronously)
        {
            if (Interlocked.Exchange(ref _completing, 1) != 0) return;
            try
            {
                var response = _context.Response;
                response.StatusCode = status;
                response.ContentType = contentType;
                response.AppendHeader("Cache-Control", "no-cache, no-store");
                response.AppendHeader("Pragma", "no-cache");
                response.AppendHeader("Expires", "-1");
                response.Write(body);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("SignalR: writing a response failed: " + e.Message);
            }
            CompletedSynchronously = synchronously;
            _completed = true;
            _done.Set();
            try
            {
                // Called on synchronous completion too: Mono's pipeline waits for the callback in every case,
                // and ASP.NET's ignores it when CompletedSynchronously is set.
                _callback?.Invoke(this);
            }
            catch (Exception e)
            {
                Trace.TraceError("SignalR: completing a request failed: " + e);
            }
        }
    }
}
