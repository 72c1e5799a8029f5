// Stand-in for Apache.NMS.ActiveMQ, written for IXREMEX from its callers: a session talks STOMP 1.2 over its own
// TCP connection, read by a thread that waits with Socket.Poll; consumers acknowledge each message (client-individual).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Apache.NMS.ActiveMQ.Commands;

namespace Apache.NMS.ActiveMQ
{
	internal sealed class Session : ISession
	{
		private static readonly Encoding Utf8 = new UTF8Encoding(false);
		private readonly Connection _connection;
		private readonly TcpClient _client;
		private readonly object _requestLock = new object(), _writeLock = new object();
		private readonly ManualResetEventSlim _answered = new ManualResetEventSlim();
		private readonly ConcurrentDictionary<string, Consumer> _consumers = new ConcurrentDictionary<string, Consumer>();
		private byte[] _buffer = new byte[65536];
		private int _length, _receipts, _subscriptions;
		private string _receipt, _error;
		private volatile Exception _failure;
		private volatile bool _closed;

		public Session(Connection connection, Uri uri)
		{
			_connection = connection;
			_client = new TcpClient(uri.Host, uri.Port > 0 ? uri.Port : 61613) { NoDelay = true };
			new Thread(Read) { IsBackground = true, Name = "NMS session" }.Start();
			Request("CONNECT", "", "accept-version", "1.2", "host", uri.Host, "heart-beat", "0,0");
		}

		public bool Started => _connection.Started;

		public IMessageProducer CreateProducer(IDestination destination) => new Producer(this, ((ActiveMQQueue)destination).Name);

		public IMessageConsumer CreateConsumer(IDestination destination) => CreateConsumer(destination, null);

		public IMessageConsumer CreateConsumer(IDestination destination, string selector)
		{
			// Only queues are handled: any other destination type fails this cast with
			// InvalidCastException, whereas Apache.NMS.ActiveMQ sessions also create consumers on
			// topics.
			var name = ((ActiveMQQueue)destination).Name.Split('?');
			var id = "s" + Interlocked.Increment(ref _subscriptions);
			var consumer = _consumers[id] = new Consumer(this, id);
			var headers = new List<string> { "id", id, "destination", "/queue/" + name[0], "ack", "client-individual" };
			if (!string.IsNullOrEmpty(selector)) headers.AddRange(new[] { "selector", selector });
			// consumer.X=v options of the queue name are ActiveMQ's activemq.X headers
			if (name.Length > 1)
				foreach (var option in name[1].Split('&').Select(o => o.Split('=')))
					headers.AddRange(new[] { option[0].Replace("consumer.", "activemq."), option[1] });
			Request("SUBSCRIBE", "", headers.ToArray());
			return consumer;
		}

		public void Send(string queue, TextMessage message)
		{
			var headers = new List<string> { "destination", "/queue/" + queue, "persistent", "true" };
			foreach (var property in (PrimitiveMap)message.Properties)
				headers.AddRange(new[] { property.Key, Convert.ToString(property.Value, CultureInfo.InvariantCulture) });
			// no content-length: ActiveMQ keeps it a text message
			Request("SEND", message.Text, headers.ToArray());
		}

		public void Ack(TextMessage message) => Write("ACK", "", "id", message.AckId);

		public void ThrowIfFailed()
		{
			if (_failure != null) throw new IOException("Lost the broker connection: " + _failure.Message, _failure);
		}

		public void Unsubscribe(string id)
		{
			_consumers.TryRemove(id, out _);
			if (!_closed && _failure == null) Request("UNSUBSCRIBE", "", "id", id);
		}

		public void Close()
		{
			if (_closed) return;
			foreach (var consumer in _consumers.Values) consumer.Closed = true;
			try
			{
				// waits for the receipt, so that the ACKs sent before are done
				if (_failure == null) Request("DISCONNECT", "");
			}
			catch (IOException)
			{
			}
			_closed = true;
			_client.Close();
		}

		/// <summary>Sends a frame and waits for its RECEIPT (CONNECTED for CONNECT); an ERROR is thrown.</summary>
		private void Request(string command, string body, params string[] headers)
		{
			lock (_requestLock)
			{
				ThrowIfFailed();
				_answered.Reset();
				_error = null;
				_receipt = command == "CONNECT" ? null : "r" + ++_receipts;
				Write(command, body, _receipt == null ? headers : headers.Concat(new[] { "receipt", _receipt }).ToArray());
				if (!_answered.Wait(30000)) throw new IOException("The broker did not answer " + command + ".");
				if (_error != null) throw new IOException("Broker error: " + _error);
				ThrowIfFailed();
			}
		}

		private void Write(string command, string body, params string[] headers)
		{
			var text = new StringBuilder(command).Append('\n');
			for (int i = 0; i < headers.Length; i += 2)
				text.Append(Escape(headers[i])).Append(':').Append(Escape(headers[i + 1])).Append('\n');
			var bytes = Utf8.GetBytes(text.Append('\n').Append(body).Append('\0').ToString());
			lock (_writeLock) _client.Client.Send(bytes);
		}

		private void Read()
		{
			try
			{
				var socket = _client.Client;
				while (!_closed)
				{
					if (socket.Poll(100000, SelectMode.SelectRead))
					{
						if (_length == _buffer.Length) Array.Resize(ref _buffer, _length * 2);
						int n = socket.Receive(_buffer, _length, _buffer.Length - _length, SocketFlags.None);
						if (n == 0) throw new IOException("The broker closed the connection.");
						_length += n;
						for (Frame frame; (frame = Parse()) != null;) Route(frame);
					}
					if (Started)
						foreach (var consumer in _consumers.Values) consumer.Dispatch();
				}
			}
			catch (Exception e)
			{
				_failure = e;
				_answered.Set();
			}
		}

		private void Route(Frame frame)
		{
			if (frame.Command == "MESSAGE")
			{
				// A received message gets only its text, its message id and its ack id, so its
				// Properties stay empty; in Apache.NMS.ActiveMQ a received message carries the
				// properties its sender set.
				if (_consumers.TryGetValue(frame["subscription"] ?? "", out var consumer) && !consumer.Closed)
					consumer.Pending.Enqueue(new TextMessage
					{
						Text = frame.Body, NMSMessageId = frame["message-id"], AckId = frame["ack"] ?? frame["message-id"],
					});
			}
			else if (frame.Command != "RECEIPT" || frame["receipt-id"] == _receipt)
			{
				if (frame.Command == "ERROR") _error = frame["message"] ?? frame.Body;
				_answered.Set();
			}
		}

		/// <summary>Takes one whole frame off the buffer, or null while it has not all come.</summary>
		private Frame Parse()
		{
			int start = 0, end;
			while (start < _length && (_buffer[start] == '\n' || _buffer[start] == '\r')) start++; // heart-beats
			var lines = new List<string>();
			while (true)
			{
				int newline = Array.IndexOf(_buffer, (byte)'\n', start, _length - start);
				if (newline < 0) return null;
				var line = Utf8.GetString(_buffer, start, newline - start).TrimEnd('\r');
				start = newline + 1;
				if (line.Length == 0) break;
				lines.Add(line);
			}
			var frame = new Frame { Command = lines[0] };
			foreach (var line in lines.Skip(1))
			{
				var colon = line.IndexOf(':');
				var name = Unescape(line.Substring(0, colon));
				if (!frame.Headers.ContainsKey(name)) frame.Headers[name] = Unescape(line.Substring(colon + 1));
			}
			if (frame["content-length"] is string length)
			{
				if ((end = start + int.Parse(length)) >= _length) return null;
			}
			else if ((end = Array.IndexOf(_buffer, (byte)0, start, _length - start)) < 0) return null;
			frame.Body = Utf8.GetString(_buffer, start, end - start);
			_length -= end + 1;
			Buffer.BlockCopy(_buffer, end + 1, _buffer, 0, _length);
			return frame;
		}

		private static string Escape(string text) => text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace(":", "\\c");

		private static string Unescape(string text) => Regex.Replace(text, @"\\[\\ncr]", m => "\\\n:\r"["\\ncr".IndexOf(m.Value[1])].ToString());

		private sealed class Frame
		{
			public string Command, Body;
			public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

			public string this[string name] => Headers.TryGetValue(name, out var value) ? value : null;
		}
	}

	internal sealed class Producer : IMessageProducer
	{
		private readonly Session _session;
		private readonly string _queue;

		public Producer(Session session, string queue)
		{
			_session = session;
			_queue = queue;
		}

		public ITextMessage CreateTextMessage(string text) => new TextMessage { Text = text };

		public void Send(IMessage message) => _session.Send(_queue, (TextMessage)message);

		/// <summary>
		/// Close does nothing in this stub, whereas closing an Apache.NMS.ActiveMQ producer
		/// releases it on the broker.
		/// </summary>
		public void Close()
		{
		}
	}

	internal sealed class Consumer : IMessageConsumer
	{
		private readonly Session _session;
		private readonly string _id;
		public readonly ConcurrentQueue<TextMessage> Pending = new ConcurrentQueue<TextMessage>();
		public volatile bool Closed;

		public Consumer(Session session, string id)
		{
			_session = session;
			_id = id;
		}

		public event MessageListener Listener;

		public IMessage ReceiveNoWait()
		{
			if (Closed) return null;
			_session.ThrowIfFailed();
			if (!_session.Started || !Pending.TryDequeue(out var message)) return null;
			_session.Ack(message);
			return message;
		}

		public void Dispatch()
		{
			for (MessageListener listener; !Closed && (listener = Listener) != null && Pending.TryDequeue(out var message);)
			{
				try
				{
					listener(message);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("NMS: a message listener failed: " + e);
				}
				_session.Ack(message);
			}
		}

		public void Close()
		{
			if (Closed) return;
			Closed = true;
			_session.Unsubscribe(_id);
		}
	}

	internal sealed class TextMessage : ITextMessage
	{
		public string Text { get; set; }

		public IPrimitiveMap Properties { get; } = new PrimitiveMap();

		public string NMSMessageId { get; set; }

		public string AckId;
	}

	internal sealed class PrimitiveMap : Dictionary<string, object>, IPrimitiveMap
	{
	}
}
