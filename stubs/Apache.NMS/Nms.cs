// Stand-in for Apache.NMS / Apache.NMS.ActiveMQ (not served here), written for IXREMEX from its callers:
// the messaging interfaces the project programs against.
using System;
using System.Collections;

namespace Apache.NMS
{
	/// <summary>A connection to the broker; sessions are created from it.</summary>
	public interface IConnection : IDisposable
	{
		/// <summary>Starts delivery of messages to the consumers of this connection's sessions.</summary>
		void Start();

		ISession CreateSession();

		/// <summary>Closes every session of this connection.</summary>
		void Close();
	}

	public interface ISession : IDisposable
	{
		IMessageProducer CreateProducer(IDestination destination);

		IMessageConsumer CreateConsumer(IDestination destination);

		/// <summary>A consumer that only receives messages matching the JMS-style selector, e.g. <c>topic = 'x'</c>.</summary>
		IMessageConsumer CreateConsumer(IDestination destination, string selector);
	}

	public interface IDestination
	{
	}

	public interface IQueue : IDestination
	{
		string QueueName { get; }
	}

	public interface IMessageProducer : IDisposable
	{
		ITextMessage CreateTextMessage(string text);

		/// <summary>Sends the message and waits until the broker has accepted it.</summary>
		void Send(IMessage message);

		void Close();
	}

	public interface IMessage
	{
		/// <summary>Application properties; travel as message headers (received values are strings).</summary>
		IPrimitiveMap Properties { get; }

		/// <summary>Id the broker gave the message (null on a message that was only created, not received).</summary>
		string NMSMessageId { get; }
	}

	public interface ITextMessage : IMessage
	{
		string Text { get; set; }
	}

	/// <summary>A map of property names to primitive values (string, bool, numbers, char).</summary>
	public interface IPrimitiveMap
	{
		/// <summary>The value, or null when the key is absent.</summary>
		object this[string key] { get; set; }

		int Count { get; }

		ICollection Keys { get; }

		bool Contains(object key);

		void Remove(object key);

		void Clear();

		string GetString(string key);

		void SetString(string key, string value);
	}

	public delegate void MessageListener(IMessage message);

	public interface IMessageConsumer : IDisposable
	{
		/// <summary>A message already received or available right now, else null. The message is acknowledged as it is returned.</summary>
		IMessage ReceiveNoWait();

		/// <summary>Messages are pushed to the handlers from a background thread, and acknowledged once they ran.</summary>
		event MessageListener Listener;

		void Close();
	}

	/// <summary>Raised for broker errors (ERROR frames), protocol errors and lost connections.</summary>
	[Serializable]
	public class NMSException : Exception
	{
		public NMSException(string message) : base(message)
		{
		}

		public NMSException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
