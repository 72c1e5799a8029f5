// Stand-in for the ASP.NET SignalR 2 server (not usable here), written for IXREMEX from its callers and the
// SignalR 2 protocol: per-connection message queues with cursors, held long polls, and dropping of idle connections.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;

namespace Microsoft.AspNet.SignalR
{
    internal sealed class Connection
    {
        private const int MaxQueued = 5000;

        // Cursors are "<epoch>-<number>": a cursor from another epoch (an earlier connection with the same id,
        // or an earlier run of the application) means the client has none of this queue yet.
        private readonly string _epoch = Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly List<KeyValuePair<long, string>> _queue = new List<KeyValuePair<long, string>>();
        private long _lastId;

        public Connection(string id, ICollection<string> hubs)
        {
            Id = id;
            Hubs = new HashSet<string>(hubs, StringComparer.OrdinalIgnoreCase);
            LastSeen = DateTime.UtcNow;
        }

        public string Id { get; }

        public readonly object Sync = new object();

        /// <summary>Names of the hubs the client subscribed to (replaced whole, read without lock).</summary>
        public volatile HashSet<string> Hubs;

        // The fields below are guarded by Sync.
        public DateTime LastSeen;
        public PendingPoll Poll;
        public bool Removed;

        public string Cursor => _epoch + "-" + _lastId.ToString(CultureInfo.InvariantCulture);

        public void Enqueue(string message)
        {
            _queue.Add(new KeyValuePair<long, string>(++_lastId, message));
            if (_queue.Count > MaxQueued) _queue.RemoveRange(0, _queue.Count - MaxQueued);
        }

        /// <summary>Reads a client's cursor, dropping what it confirms it has; returns the number it has seen up to.</summary>
        public long Acknowledge(string cursor)
        {
            long seen = 0;
            if (!string.IsNullOrEmpty(cursor))
            {
                var dash = cursor.LastIndexOf('-');
                if (dash > 0 && cursor.Substring(0, dash) == _epoch
                    && long.TryParse(cursor.Substring(dash + 1), NumberStyles.None, CultureInfo.InvariantCulture, out var n)
                    && n <= _lastId)
                    seen = n;
            }
            var drop = 0;
            while (drop < _queue.Count && _queue[drop].Key <= seen) drop++;
            if (drop > 0) _queue.RemoveRange(0, drop);
            return seen;
        }

        public bool HasAfter(long seen) => _queue.Count > 0 && _queue[_queue.Count - 1].Key > seen;

        /// <summary>The long-polling response carrying every queued message after <paramref name="seen"/>.</summary>
        public string PollResponse(long seen, bool initialize)
        {
            var json = new StringBuilder("{\"C\":");
            json.Append(Json.Quote(Cursor));
            if (initialize) json.Append(",\"S\":1");
            json.Append(",\"M\":[");
            var first = true;
            foreach (var item in _queue)
            {
                if (item.Key <= seen) continue;
                if (!first) json.Append(',');
                json.Append(item.Value);
                first = false;
            }
            return json.Append("]}").ToString();
        }
    }

    /// <summary>A long poll waiting for messages; it is answered exactly once, by whoever takes it from Connection.Poll.</summary>
    internal sealed class PendingPoll
    {
        public PendingPoll(PendingRequest request, long seen, DateTime deadline)
        {
            Request = request;
            Seen = seen;
            Deadline = deadline;
        }

        public PendingRequest Request { get; }

        public long Seen { get; }

        public DateTime Deadline { get; }
    }

    internal static class ConnectionStore
    {
        private static readonly ConcurrentDictionary<string, Connection> Connections =
            new ConcurrentDictionary<string, Connection>(StringComparer.Ordinal);

        private static readonly Timer Sweeper = new Timer(_ => Sweep(), null, 1000, 1000);

        public static Connection GetOrAdd(string id, ICollection<string> hubs)
        {
            var connection = Connections.GetOrAdd(id, key => new Connection(key, hubs));
            if (hubs.Count > 0) connection.Hubs = new HashSet<string>(hubs, StringComparer.OrdinalIgnoreCase);
            lock (connection.Sync) connection.LastSeen = DateTime.UtcNow;
            return connection;
        }

        public static Connection Find(string id) => id != null && Connections.TryGetValue(id, out var c) ? c : null;

        /// <summary>Answers a long poll at once when messages after its cursor are queued, else holds it.</summary>
        public static void Poll(string id, ICollection<string> hubs, string cursor, PendingRequest request)
        {
            while (true)
            {
                var connection = GetOrAdd(id, hubs);
                PendingPoll replaced;
                string response = null;
                lock (connection.Sync)
                {
                    if (connection.Removed) continue;
                    var seen = connection.Acknowledge(cursor);
                    replaced = connection.Poll;
                    connection.Poll = null;
                    connection.LastSeen = DateTime.UtcNow;
                    if (connection.HasAfter(seen))
                        response = connection.PollResponse(seen, false);
                    else
                        connection.Poll = new PendingPoll(request, seen, DateTime.UtcNow + GlobalHost.Configuration.ConnectionTimeout);
                }
                if (replaced != null) Answer(connection, replaced, true);
                if (response != null) request.Complete(200, PendingRequest.JsonType, response, true);
                return;
            }
        }

        /// <summary>Queues a message for every selected connection of the hub and wakes their held polls.</summary>
        public static void Send(string hubName, Func<string, bool> selects, string message)
        {
            foreach (var connection in Connections.Values)
            {
                if (!connection.Hubs.Contains(hubName) || !selects(connection.Id)) continue;
                PendingPoll poll;
                lock (connection.Sync)
                {
                    if (connection.Removed) continue;
                    connection.Enqueue(message);
                    poll = connection.Poll;
                    connection.Poll = null;
                }
                if (poll != null) Answer(connection, poll, true);
            }
        }

        public static void Abort(string id)
        {
            var connection = Find(id);
            if (connection == null) return;
            PendingPoll poll;
            lock (connection.Sync)
            {
                connection.Removed = true;
                poll = connection.Poll;
                connection.Poll = null;
                ((ICollection<KeyValuePair<string, Connection>>)Connections).Remove(new KeyValuePair<string, Connection>(id, connection));
            }
            if (poll != null) Answer(connection, poll, true);
        }

        /// <summary>Ends a held poll (taken from its connection) with what is queued; off the caller's thread when asked.</summary>
        private static void Answer(Connection connection, PendingPoll poll, bool offThread)
        {
            if (offThread)
            {
                ThreadPool.QueueUserWorkItem(_ => Answer(connection, poll, false));
                return;
            }
            string response;
            lock (connection.Sync)
            {
                response = connection.PollResponse(poll.Seen, false);
                connection.LastSeen = DateTime.UtcNow;
            }
            poll.Request.Complete(200, PendingRequest.JsonType, response, false);
        }

        private static void Sweep()
        {
            try
            {
                var now = DateTime.UtcNow;
                var disconnect = GlobalHost.Configuration.DisconnectTimeout;
                foreach (var connection in Connections.Values)
                {
                    PendingPoll expired = null;
                    lock (connection.Sync)
                    {
                        if (connection.Poll != null)
                        {
                            if (connection.Poll.Deadline <= now)
                            {
                                expired = connection.Poll;
                                connection.Poll = null;
                            }
                        }
                        else if (now - connection.LastSeen > disconnect)
                        {
                            connection.Removed = true;
                            ((ICollection<KeyValuePair<string, Connection>>)Connections).Remove(
                                new KeyValuePair<string, Connection>(connection.Id, connection));
                        }
                    }
                    if (expired != null) Answer(connection, expired, true);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("SignalR: sweeping connections failed: " + e);
            }
        }
    }
}
