// Stand-in for Apache.NMS / Apache.NMS.ActiveMQ (not served here), written for IXREMEX from its callers:
// a session (one STOMP connection), its producers (SEND) and consumers (SUBSCRIBE, client-individual ACK).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Apache.NMS.ActiveMQ.Commands;

namespace Apache.NMS.ActiveMQ
{
	internal sealed class Session : ISession
	{
		private const int ConnectTimeoutMs = 10000;
		private const int RequestTimeoutMs = 30000;
		private const int DefaultPrefetch = 1000;

		private readonly Connection _connection;
		private readonly StompChannel _channel;
		private readonly ConcurrentDictionary<string, Consumer> _consumers = new ConcurrentDictionary<string, Consumer>();
		private readonly object _threadLock = new object();
		private Thread _listenerThread;
		private int _consumerSequence;
		private volatile bool _closed;

		public Session(Connection connection)
		{
			_connection = connection;
			_channel = StompChannel.Open(connection.Address, OnMessage, ConnectTimeoutMs);
		}

		public bool IsStarted => _connection.IsStarted && !_closed;

		public IMessageProducer CreateProducer(IDestination destination)
		{
			ThrowIfClosed();
			return new Producer(this, QueueOf(destination));
		}

		public IMessageConsumer CreateConsumer(IDestination destination)
		{
			return CreateConsumer(destination, null);
		}

		public IMessageConsumer CreateConsumer(IDestination destination, string selector)
		{
			ThrowIfClosed();
			var queue = QueueOf(destination);
			var id = "sub-" + Interlocked.Increment(ref _consumerSequence).ToString(CultureInfo.InvariantCulture);
			var consumer = new Consumer(this, id);
			_consumers[id] = consumer;

			var subscribe = new StompFrame("SUBSCRIBE");
			subscribe["id"] = id;
			subscribe["destination"] = "/queue/" + queue.QueueName;
			subscribe["ack"] = _channel.Version == "1.0" ? "client" : "client-individual";
			if (!string.IsNullOrWhiteSpace(selector))
			{
				subscribe["selector"] = selector;
			}
			// Destination options "consumer.X=v" are ActiveMQ consumer settings, given over STOMP as "activemq.X:v".
			foreach (var option in queue.Options.Where(o => o.Key.StartsWith("consumer.", StringComparison.Ordinal)))
			{
				subscribe["activemq." + option.Key.Substring("consumer.".Length)] = option.Value;
			}
			if (subscribe["activemq.prefetchSize"] == null)
			{
				subscribe["activemq.prefetchSize"] = DefaultPrefetch.ToString(CultureInfo.InvariantCulture);
			}

			try
			{
				_channel.Request(subscribe, RequestTimeoutMs);
			}
			catch
			{
				_consumers.TryRemove(id, out _);
				throw;
			}
			return consumer;
		}

		private static ActiveMQQueue QueueOf(IDestination destination)
		{
			if (destination is ActiveMQQueue queue)
			{
				return queue;
			}
			if (destination is IQueue other)
			{
				return new ActiveMQQueue(other.QueueName);
			}
			throw new NotSupportedException("Only queues are supported (use ActiveMQQueue).");
		}

		private void ThrowIfClosed()
		{
			if (_closed)
			{
				throw new NMSException("The session is closed.");
			}
			_channel.ThrowIfFailed();
		}

		public void ThrowIfFailed()
		{
			_channel.ThrowIfFailed();
		}

		/// <summary>Called by the reading thread for each MESSAGE frame.</summary>
		private void OnMessage(StompFrame frame)
		{
			var subscription = frame["subscription"];
			if (subscription != null && _consumers.TryGetValue(subscription, out var consumer))
			{
				consumer.Enqueue(TextMessage.FromFrame(frame));
			}
			// A message for a consumer already closed is not acknowledged: the broker gives it to another one.
		}

		/// <summary>Reads what the broker sent, unless another thread is reading already.</summary>
		public void TryPump(int waitMicroseconds, int lockWaitMs)
		{
			if (Monitor.TryEnter(_channel.PumpLock, lockWaitMs))
			{
				try
				{
					_channel.Pump(waitMicroseconds);
				}
				finally
				{
					Monitor.Exit(_channel.PumpLock);
				}
			}
		}

		public void Send(string queueName, IMessage message)
		{
			ThrowIfClosed();
			var send = new StompFrame("SEND");
			send["destination"] = "/queue/" + queueName;
			send["persistent"] = "true";
			var properties = message.Properties;
			if (properties != null)
			{
				foreach (var key in properties.Keys.Cast<object>().Select(k => k.ToString()))
				{
					var value = properties[key];
					if (value != null && !TextMessage.IsReservedHeader(key))
					{
						send[key] = FormatProperty(value);
					}
				}
			}
			// No content-length: ActiveMQ then stores the message as a text message.
			var text = (message as ITextMessage)?.Text ?? "";
			if (text.IndexOf('\0') >= 0)
			{
				throw new ArgumentException("A text message sent over STOMP cannot contain NUL characters.");
			}
			send.Body = new UTF8Encoding(false).GetBytes(text);
			_channel.Request(send, RequestTimeoutMs);
		}

		private static string FormatProperty(object value)
		{
			if (value is bool flag)
			{
				return flag ? "true" : "false";
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public void Ack(TextMessage message)
		{
			var ack = new StompFrame("ACK");
			// STOMP 1.2 names the message by the "ack" header of the MESSAGE; 1.0/1.1 by subscription + message-id.
			ack["id"] = message.AckId ?? message.NMSMessageId;
			ack["subscription"] = message.Subscription;
			ack["message-id"] = message.NMSMessageId;
			_channel.Write(ack);
		}

		public void RemoveConsumer(Consumer consumer)
		{
			if (!_consumers.TryRemove(consumer.Id, out _) || _closed || _channel.IsFailed)
			{
				return;
			}
			var unsubscribe = new StompFrame("UNSUBSCRIBE");
			unsubscribe["id"] = consumer.Id;
			try
			{
				_channel.Request(unsubscribe, RequestTimeoutMs);
			}
			catch (NMSException)
			{
				// The connection is gone; the broker drops the subscription with it.
			}
		}

		public void EnsureListenerThread()
		{
			lock (_threadLock)
			{
				if (_listenerThread != null || _closed)
				{
					return;
				}
				_listenerThread = new Thread(ListenerLoop) { IsBackground = true, Name = "NMS session listener" };
				_listenerThread.Start();
			}
		}

		private void ListenerLoop()
		{
			while (!_closed)
			{
				try
				{
					if (!_connection.WaitStarted(200))
					{
						continue;
					}
					TryPump(100 * 1000, 50);
					foreach (var consumer in _consumers.Values)
					{
						consumer.DispatchToListener();
					}
				}
				catch (NMSException ex)
				{
					if (!_closed)
					{
						Console.Error.WriteLine("NMS: message listener stopped: " + ex.Message);
					}
					return;
				}
			}
		}

		public void Close()
		{
			if (_closed)
			{
				return;
			}
			_closed = true;
			_connection.Forget(this);
			Thread thread;
			lock (_threadLock)
			{
				thread = _listenerThread;
			}
			if (thread != null && thread != Thread.CurrentThread)
			{
				thread.Join(2000);
			}
			foreach (var consumer in _consumers.Values)
			{
				consumer.MarkClosed();
			}
			_consumers.Clear();
			_channel.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}

	internal sealed class Producer : IMessageProducer
	{
		private readonly Session _session;
		private readonly string _queueName;
		private volatile bool _closed;

		public Producer(Session session, ActiveMQQueue queue)
		{
			_session = session;
			_queueName = queue.QueueName;
		}

		public ITextMessage CreateTextMessage(string text)
		{
			return new TextMessage(text);
		}

		public void Send(IMessage message)
		{
			if (message == null)
			{
				throw new ArgumentNullException(nameof(message));
			}
			if (_closed)
			{
				throw new NMSException("The producer is closed.");
			}
			_session.Send(_queueName, message);
		}

		public void Close()
		{
			_closed = true;
		}

		public void Dispose()
		{
			Close();
		}
	}

	internal sealed class Consumer : IMessageConsumer
	{
		private readonly Session _session;
		private readonly ConcurrentQueue<TextMessage> _pending = new ConcurrentQueue<TextMessage>();
		private readonly object _listenerLock = new object();
		private MessageListener _listener;
		private volatile bool _closed;

		public Consumer(Session session, string id)
		{
			_session = session;
			Id = id;
		}

		public string Id { get; }

		public event MessageListener Listener
		{
			add
			{
				lock (_listenerLock)
				{
					_listener += value;
				}
				_session.EnsureListenerThread();
			}
			remove
			{
				lock (_listenerLock)
				{
					_listener -= value;
				}
			}
		}

		public void Enqueue(TextMessage message)
		{
			if (!_closed)
			{
				_pending.Enqueue(message);
			}
		}

		public IMessage ReceiveNoWait()
		{
			if (_closed)
			{
				return null;
			}
			_session.ThrowIfFailed();
			if (!_session.IsStarted)
			{
				return null;
			}
			if (!_pending.TryDequeue(out var message))
			{
				_session.TryPump(0, 0);
				if (!_pending.TryDequeue(out message))
				{
					return null;
				}
			}
			_session.Ack(message);
			return message;
		}

		/// <summary>Runs the listener for each pending message (on the session's reader thread), then acknowledges it.</summary>
		public void DispatchToListener()
		{
			while (!_closed)
			{
				MessageListener listener;
				lock (_listenerLock)
				{
					listener = _listener;
				}
				if (listener == null || !_pending.TryDequeue(out var message))
				{
					return;
				}
				try
				{
					listener(message);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("NMS: message listener threw: " + ex);
				}
				_session.Ack(message);
			}
		}

		public void MarkClosed()
		{
			_closed = true;
			while (_pending.TryDequeue(out _))
			{
			}
		}

		public void Close()
		{
			if (_closed)
			{
				return;
			}
			MarkClosed();
			_session.RemoveConsumer(this);
		}

		public void Dispose()
		{
			Close();
		}
	}
}
