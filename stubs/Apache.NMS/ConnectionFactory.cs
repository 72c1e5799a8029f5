// Stand-in for Apache.NMS / Apache.NMS.ActiveMQ (not served here), written for IXREMEX from its callers:
// the connection factory and connection; each session gets its own STOMP connection to the ActiveMQ broker.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Apache.NMS.ActiveMQ
{
	/// <summary>
	/// Creates connections to the broker's STOMP connector. Accepted addresses: <c>tcp://host:port</c>,
	/// <c>stomp://host:port</c>, the same behind an <c>activemq:</c> or <c>stomp:</c> prefix, a bare <c>host:port</c>,
	/// optionally with <c>user:password@</c> and <c>?options</c> (ignored). The port defaults to 61613.
	/// </summary>
	public class ConnectionFactory
	{
		private readonly BrokerAddress _address;

		public ConnectionFactory(string brokerUri)
		{
			_address = BrokerAddress.Parse(brokerUri);
		}

		public IConnection CreateConnection()
		{
			return new Connection(_address);
		}
	}

	internal sealed class BrokerAddress
	{
		public const int DefaultStompPort = 61613;

		public string Host { get; private set; }

		public int Port { get; private set; }

		public string UserName { get; private set; }

		public string Password { get; private set; }

		public static BrokerAddress Parse(string brokerUri)
		{
			if (string.IsNullOrWhiteSpace(brokerUri))
			{
				throw new ArgumentException("The broker address is empty (expected e.g. tcp://127.0.0.1:61613).", nameof(brokerUri));
			}
			var text = brokerUri.Trim();

			// Strip "activemq:" / "stomp:" prefixes, but keep a "stomp://" scheme.
			bool stripped;
			do
			{
				stripped = false;
				foreach (var prefix in new[] { "activemq:", "stomp:" })
				{
					if (text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && !text.Substring(prefix.Length).StartsWith("//"))
					{
						text = text.Substring(prefix.Length);
						stripped = true;
					}
				}
			}
			while (stripped);

			// failover:(uri1,uri2)?options or failover:uri1,uri2 -> the first broker.
			if (text.StartsWith("failover:", StringComparison.OrdinalIgnoreCase))
			{
				text = text.Substring("failover:".Length).TrimStart('(');
				int end = text.IndexOfAny(new[] { ',', ')' });
				if (end >= 0)
				{
					text = text.Substring(0, end);
				}
			}

			if (text.IndexOf("://", StringComparison.Ordinal) < 0)
			{
				text = "tcp://" + text;
			}

			if (!Uri.TryCreate(text, UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host))
			{
				throw new ArgumentException("Cannot read the broker address '" + brokerUri + "' (expected e.g. tcp://127.0.0.1:61613).", nameof(brokerUri));
			}
			var scheme = uri.Scheme.ToLowerInvariant();
			if (scheme != "tcp" && scheme != "stomp" && scheme != "nio" && scheme != "stomp+nio")
			{
				throw new NotSupportedException("Broker address scheme '" + uri.Scheme + "' is not supported; use tcp://host:port of the STOMP connector.");
			}

			var address = new BrokerAddress
			{
				Host = uri.DnsSafeHost,
				Port = uri.Port > 0 ? uri.Port : DefaultStompPort,
			};
			if (!string.IsNullOrEmpty(uri.UserInfo))
			{
				var parts = uri.UserInfo.Split(new[] { ':' }, 2);
				address.UserName = Uri.UnescapeDataString(parts[0]);
				address.Password = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
			}
			return address;
		}

		public override string ToString()
		{
			return Host + ":" + Port;
		}
	}

	internal sealed class Connection : IConnection
	{
		private readonly List<Session> _sessions = new List<Session>();
		private readonly ManualResetEventSlim _started = new ManualResetEventSlim(false);
		private volatile bool _closed;

		public Connection(BrokerAddress address)
		{
			Address = address;
		}

		public BrokerAddress Address { get; }

		public bool IsStarted => _started.IsSet && !_closed;

		public void Start()
		{
			if (_closed)
			{
				throw new NMSException("The connection is closed.");
			}
			_started.Set();
		}

		/// <summary>Waits until Start was called; false on time-out.</summary>
		public bool WaitStarted(int timeoutMs)
		{
			return _started.Wait(timeoutMs) && !_closed;
		}

		public ISession CreateSession()
		{
			if (_closed)
			{
				throw new NMSException("The connection is closed.");
			}
			var session = new Session(this);
			lock (_sessions)
			{
				_sessions.Add(session);
			}
			return session;
		}

		internal void Forget(Session session)
		{
			lock (_sessions)
			{
				_sessions.Remove(session);
			}
		}

		public void Close()
		{
			_closed = true;
			Session[] sessions;
			lock (_sessions)
			{
				sessions = _sessions.ToArray();
				_sessions.Clear();
			}
			foreach (var session in sessions)
			{
				session.Close();
			}
		}

		public void Dispose()
		{
			Close();
		}
	}
}
