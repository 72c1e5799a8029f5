// Stand-in for Apache.NMS / Apache.NMS.ActiveMQ, written for IXREMEX from its callers: the messaging
// interfaces, the queue and the connection factory; each session is one STOMP connection (Stomp.cs).
using System;
using System.Collections.Generic;

namespace Apache.NMS
{
	/// <summary>
	/// Unlike Apache.NMS, these interfaces do not extend IDisposable; Close is the only release.
	/// </summary>
	public interface IConnection
	{
		/// <summary>Starts delivery to the consumers of this connection's sessions.</summary>
		void Start();

		ISession CreateSession();

		void Close();
	}

	public interface ISession
	{
		IMessageProducer CreateProducer(IDestination destination);

		IMessageConsumer CreateConsumer(IDestination destination);

		/// <summary>A consumer of the messages matching a JMS selector, e.g. <c>topic = 'x'</c>.</summary>
		IMessageConsumer CreateConsumer(IDestination destination, string selector);
	}

	public interface IDestination
	{
	}

	public interface IMessageProducer
	{
		ITextMessage CreateTextMessage(string text);

		/// <summary>Returns once the broker has taken the message.</summary>
		void Send(IMessage message);

		void Close();
	}

	public interface IMessage
	{
		/// <summary>Sent as message headers, which selectors test.</summary>
		IPrimitiveMap Properties { get; }

		string NMSMessageId { get; }
	}

	public interface ITextMessage : IMessage
	{
		string Text { get; }
	}

	public interface IPrimitiveMap
	{
		object this[string key] { get; set; }
	}

	public delegate void MessageListener(IMessage message);

	public interface IMessageConsumer
	{
		/// <summary>A message already received, acknowledged as it is returned; else null.</summary>
		IMessage ReceiveNoWait();

		/// <summary>Called on the session's thread for each message, which is acknowledged after it.</summary>
		event MessageListener Listener;

		void Close();
	}
}

namespace Apache.NMS.ActiveMQ.Commands
{
	/// <summary>A queue; "name?consumer.prefetchSize=1" gives options to its consumers.</summary>
	public class ActiveMQQueue : IDestination
	{
		internal readonly string Name;

		public ActiveMQQueue(string name)
		{
			Name = name;
		}
	}
}

namespace Apache.NMS.ActiveMQ
{
	/// <summary>Connects to the broker's STOMP connector, e.g. tcp://127.0.0.1:61613.</summary>
	public class ConnectionFactory
	{
		private readonly Uri _uri;

		public ConnectionFactory(string brokerUri)
		{
			_uri = new Uri(brokerUri);
		}

		public IConnection CreateConnection() => new Connection(_uri);
	}

	internal sealed class Connection : IConnection
	{
		private readonly Uri _uri;
		private readonly List<Session> _sessions = new List<Session>();

		public Connection(Uri uri)
		{
			_uri = uri;
		}

		public volatile bool Started;

		public void Start() => Started = true;

		public ISession CreateSession()
		{
			var session = new Session(this, _uri);
			lock (_sessions) _sessions.Add(session);
			return session;
		}

		public void Close()
		{
			lock (_sessions)
			{
				foreach (var session in _sessions) session.Close();
				_sessions.Clear();
			}
		}
	}
}
