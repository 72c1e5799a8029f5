// Stand-in for Apache.NMS / Apache.NMS.ActiveMQ (not served here), written for IXREMEX from its callers:
// talks STOMP 1.1/1.2 to the ActiveMQ broker over one TCP connection per session.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Apache.NMS.ActiveMQ
{
	/// <summary>One STOMP frame: command, headers in order (the first of repeated names wins), body.</summary>
	internal sealed class StompFrame
	{
		public StompFrame(string command)
		{
			Command = command;
		}

		public string Command { get; }

		public List<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();

		public byte[] Body { get; set; } = new byte[0];

		public string this[string name]
		{
			get
			{
				foreach (var header in Headers)
				{
					if (header.Key == name)
					{
						return header.Value;
					}
				}
				return null;
			}
			set
			{
				Headers.RemoveAll(h => h.Key == name);
				if (value != null)
				{
					Headers.Add(new KeyValuePair<string, string>(name, value));
				}
			}
		}
	}

	/// <summary>
	/// A STOMP connection. Writes are serialized by a lock; reading is done by whichever thread holds
	/// <see cref="PumpLock"/> and calls <see cref="Pump"/>, which waits with Socket.Poll (never a timed-out read)
	/// and hands MESSAGE frames to the owner's callback and RECEIPT/ERROR frames to the waiting request.
	/// </summary>
	internal sealed class StompChannel
	{
		private const int MaxHeaderBytes = 1024 * 1024;
		private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

		private readonly object _writeLock = new object();
		private readonly ConcurrentDictionary<string, ReceiptWaiter> _receipts = new ConcurrentDictionary<string, ReceiptWaiter>();
		private readonly Action<StompFrame> _onMessage;
		private readonly string _endpoint;
		private Socket _socket;
		private byte[] _buffer = new byte[64 * 1024];
		private int _start;
		private int _end;
		private int _receiptSequence;
		private volatile bool _connected;
		private volatile Exception _failure;

		/// <summary>Held by the thread that reads from the socket.</summary>
		public readonly object PumpLock = new object();

		private StompChannel(string endpoint, Action<StompFrame> onMessage)
		{
			_endpoint = endpoint;
			_onMessage = onMessage;
		}

		/// <summary>The STOMP version the broker chose ("1.0", "1.1" or "1.2").</summary>
		public string Version { get; private set; }

		public bool IsFailed => _failure != null;

		private bool Escaping => Version != null && Version != "1.0";

		/// <summary>Opens the TCP connection and does the CONNECT / CONNECTED handshake.</summary>
		public static StompChannel Open(BrokerAddress address, Action<StompFrame> onMessage, int timeoutMs)
		{
			var channel = new StompChannel(address.Host + ":" + address.Port, onMessage);
			channel._socket = ConnectSocket(address.Host, address.Port);
			try
			{
				var connect = new StompFrame("CONNECT");
				connect["accept-version"] = "1.1,1.2";
				connect["host"] = address.Host;
				connect["heart-beat"] = "0,0";
				if (address.UserName != null)
				{
					connect["login"] = address.UserName;
					connect["passcode"] = address.Password ?? "";
				}
				channel.Write(connect);

				var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
				while (!channel._connected)
				{
					if (DateTime.UtcNow > deadline)
					{
						throw new NMSException("No CONNECTED answer from " + channel._endpoint +
							" within " + timeoutMs + " ms; is it the broker's STOMP port?");
					}
					lock (channel.PumpLock)
					{
						channel.Pump(100 * 1000);
					}
				}
				return channel;
			}
			catch
			{
				channel.Abort();
				throw;
			}
		}

		private static Socket ConnectSocket(string host, int port)
		{
			IPAddress[] addresses;
			if (IPAddress.TryParse(host, out var literal))
			{
				addresses = new[] { literal };
			}
			else
			{
				try
				{
					addresses = Dns.GetHostAddresses(host);
				}
				catch (SocketException ex)
				{
					throw new NMSException("Cannot resolve broker host '" + host + "': " + ex.Message, ex);
				}
				// IPv4 first: brokers are often bound to 127.0.0.1 only.
				Array.Sort(addresses, (a, b) => (a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1)
					.CompareTo(b.AddressFamily == AddressFamily.InterNetwork ? 0 : 1));
			}

			Exception last = null;
			foreach (var address in addresses)
			{
				var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				try
				{
					socket.NoDelay = true;
					socket.Connect(new IPEndPoint(address, port));
					return socket;
				}
				catch (SocketException ex)
				{
					last = ex;
					socket.Close();
				}
			}
			throw new NMSException("Cannot connect to the broker at " + host + ":" + port +
				(last != null ? ": " + last.Message : ""), last);
		}

		public void ThrowIfFailed()
		{
			var failure = _failure;
			if (failure != null)
			{
				throw failure is NMSException ? new NMSException(failure.Message, failure) : new NMSException("Connection failed: " + failure.Message, failure);
			}
		}

		/// <summary>Sends a frame without waiting for the broker.</summary>
		public void Write(StompFrame frame)
		{
			var bytes = Encode(frame);
			lock (_writeLock)
			{
				ThrowIfFailed();
				try
				{
					int sent = 0;
					while (sent < bytes.Length)
					{
						sent += _socket.Send(bytes, sent, bytes.Length - sent, SocketFlags.None);
					}
				}
				catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
				{
					throw Fail(new NMSException("Lost the connection to the broker at " + _endpoint + ": " + ex.Message, ex));
				}
			}
		}

		/// <summary>Sends a frame with a receipt header and waits for the RECEIPT (or throws the ERROR's message).</summary>
		public void Request(StompFrame frame, int timeoutMs)
		{
			var id = "r-" + Interlocked.Increment(ref _receiptSequence).ToString(CultureInfo.InvariantCulture);
			var waiter = new ReceiptWaiter();
			_receipts[id] = waiter;
			try
			{
				frame["receipt"] = id;
				Write(frame);
				var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
				while (!waiter.Done.IsSet)
				{
					ThrowIfFailed();
					if (DateTime.UtcNow > deadline)
					{
						throw new NMSException("The broker did not confirm " + frame.Command + " within " + timeoutMs + " ms.");
					}
					// Read ourselves unless another thread is already reading; then just wait for it to route the receipt.
					if (Monitor.TryEnter(PumpLock, 10))
					{
						try
						{
							if (!waiter.Done.IsSet)
							{
								Pump(20 * 1000);
							}
						}
						finally
						{
							Monitor.Exit(PumpLock);
						}
					}
					else
					{
						waiter.Done.Wait(10);
					}
				}
				if (waiter.Error != null)
				{
					throw new NMSException(waiter.Error.Message, waiter.Error);
				}
			}
			finally
			{
				_receipts.TryRemove(id, out _);
			}
		}

		/// <summary>
		/// Reads what the broker sent, waiting at most <paramref name="waitMicroseconds"/> for the first bytes,
		/// and routes the complete frames. The caller holds <see cref="PumpLock"/>. Returns the number of frames.
		/// </summary>
		public int Pump(int waitMicroseconds)
		{
			ThrowIfFailed();
			int frames = 0;
			try
			{
				int wait = waitMicroseconds;
				for (int reads = 0; reads < 64 && _socket.Poll(wait, SelectMode.SelectRead); reads++)
				{
					wait = 0;
					EnsureSpace(Math.Max(_socket.Available, 4096));
					int n = _socket.Receive(_buffer, _end, _buffer.Length - _end, SocketFlags.None);
					if (n == 0)
					{
						throw Fail(new NMSException("The broker at " + _endpoint + " closed the connection" + (_connected ? "." :
							" during the STOMP handshake (is it the broker's STOMP port? OpenWire is usually 61616, STOMP 61613).")));
					}
					_end += n;
					frames += ParseFrames();
				}
			}
			catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
			{
				throw Fail(new NMSException("Lost the connection to the broker at " + _endpoint + ": " + ex.Message, ex));
			}
			return frames;
		}

		/// <summary>Says goodbye (waiting briefly for the broker to confirm, so earlier ACKs are processed) and closes.</summary>
		public void Close()
		{
			if (_failure == null)
			{
				try
				{
					Request(new StompFrame("DISCONNECT"), 2000);
				}
				catch (NMSException)
				{
				}
			}
			Abort();
		}

		private void Abort()
		{
			Fail(new NMSException("The connection to the broker is closed."));
			try
			{
				_socket?.Close();
			}
			catch (Exception)
			{
			}
		}

		private Exception Fail(Exception failure)
		{
			if (_failure == null)
			{
				_failure = failure;
			}
			foreach (var waiter in _receipts.Values)
			{
				waiter.Complete(_failure);
			}
			return failure;
		}

		private void EnsureSpace(int wanted)
		{
			if (_start > 0 && _buffer.Length - _end < wanted)
			{
				Buffer.BlockCopy(_buffer, _start, _buffer, 0, _end - _start);
				_end -= _start;
				_start = 0;
			}
			if (_buffer.Length - _end < wanted)
			{
				Array.Resize(ref _buffer, Math.Max(_buffer.Length * 2, _end + wanted));
			}
		}

		private int ParseFrames()
		{
			int count = 0;
			StompFrame frame;
			while ((frame = ParseFrame()) != null)
			{
				count++;
				Route(frame);
			}
			if (_start == _end)
			{
				_start = _end = 0;
			}
			return count;
		}

		/// <summary>Takes one complete frame off the buffer, or returns null if it has not fully arrived.</summary>
		private StompFrame ParseFrame()
		{
			// End-of-line bytes between frames are heart-beats.
			while (_start < _end && (_buffer[_start] == (byte)'\n' || _buffer[_start] == (byte)'\r'))
			{
				_start++;
			}
			if (_start == _end)
			{
				return null;
			}
			byte first = _buffer[_start];
			if (first < (byte)'A' || first > (byte)'Z')
			{
				throw Fail(new NMSException("The endpoint " + _endpoint + " does not speak STOMP " +
					"(is it the OpenWire port? point the address at the broker's STOMP connector)."));
			}

			var lines = new List<string>();
			int lineStart = _start;
			int bodyStart = -1;
			while (true)
			{
				int newline = Array.IndexOf(_buffer, (byte)'\n', lineStart, _end - lineStart);
				if (newline < 0)
				{
					if (_end - _start > MaxHeaderBytes)
					{
						throw Fail(new NMSException("Protocol error: frame headers from " + _endpoint + " are too long."));
					}
					return null;
				}
				int lineEnd = newline > lineStart && _buffer[newline - 1] == (byte)'\r' ? newline - 1 : newline;
				if (lineEnd == lineStart)
				{
					bodyStart = newline + 1;
					break;
				}
				lines.Add(Utf8.GetString(_buffer, lineStart, lineEnd - lineStart));
				lineStart = newline + 1;
			}

			var frame = new StompFrame(lines[0]);
			bool unescape = Escaping && frame.Command != "CONNECTED";
			for (int i = 1; i < lines.Count; i++)
			{
				var line = lines[i];
				int colon = line.IndexOf(':');
				var name = colon < 0 ? line : line.Substring(0, colon);
				var value = colon < 0 ? "" : line.Substring(colon + 1);
				if (unescape)
				{
					name = Unescape(name);
					value = Unescape(value);
				}
				frame.Headers.Add(new KeyValuePair<string, string>(name, value));
			}

			int bodyEnd;
			var lengthHeader = frame["content-length"];
			if (lengthHeader != null && int.TryParse(lengthHeader.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var length))
			{
				bodyEnd = bodyStart + length;
				if (bodyEnd + 1 > _end)
				{
					return null;
				}
				if (_buffer[bodyEnd] != 0)
				{
					throw Fail(new NMSException("Protocol error: frame body from " + _endpoint + " is not NUL-terminated."));
				}
			}
			else
			{
				bodyEnd = Array.IndexOf(_buffer, (byte)0, bodyStart, _end - bodyStart);
				if (bodyEnd < 0)
				{
					return null;
				}
			}
			frame.Body = new byte[bodyEnd - bodyStart];
			Buffer.BlockCopy(_buffer, bodyStart, frame.Body, 0, frame.Body.Length);
			_start = bodyEnd + 1;
			return frame;
		}

		private void Route(StompFrame frame)
		{
			switch (frame.Command)
			{
				case "CONNECTED":
					Version = frame["version"] ?? "1.0";
					_connected = true;
					break;
				case "MESSAGE":
					_onMessage(frame);
					break;
				case "RECEIPT":
					var receiptId = frame["receipt-id"];
					if (receiptId != null && _receipts.TryGetValue(receiptId, out var waiter))
					{
						waiter.Complete(null);
					}
					break;
				case "ERROR":
					var error = ErrorOf(frame);
					var errorReceipt = frame["receipt-id"];
					if (errorReceipt != null && _receipts.TryGetValue(errorReceipt, out var failed))
					{
						failed.Complete(error);
					}
					else
					{
						// An ERROR not tied to a request ends the connection (the broker closes it).
						throw Fail(error);
					}
					break;
			}
		}

		private static NMSException ErrorOf(StompFrame frame)
		{
			// The "message" header is the short text; the body often carries details (for ActiveMQ a stack trace,
			// whose first line is the exception).
			var message = frame["message"];
			var body = Utf8.GetString(frame.Body).Trim('\0', '\r', '\n', ' ');
			int newline = body.IndexOf('\n');
			var firstLine = (newline < 0 ? body : body.Substring(0, newline)).Trim();
			string text;
			if (string.IsNullOrEmpty(message))
			{
				text = firstLine;
			}
			else if (string.IsNullOrEmpty(firstLine) || firstLine == message)
			{
				text = message;
			}
			else
			{
				text = message + " (" + firstLine + ")";
			}
			return new NMSException("Broker error: " + (string.IsNullOrEmpty(text) ? "(no message)" : text));
		}

		private byte[] Encode(StompFrame frame)
		{
			bool escape = Escaping && frame.Command != "CONNECT";
			var head = new StringBuilder();
			head.Append(frame.Command).Append('\n');
			foreach (var header in frame.Headers)
			{
				head.Append(escape ? Escape(header.Key) : header.Key).Append(':')
					.Append(escape ? Escape(header.Value) : header.Value).Append('\n');
			}
			head.Append('\n');
			var headBytes = Utf8.GetBytes(head.ToString());
			var bytes = new byte[headBytes.Length + frame.Body.Length + 1];
			Buffer.BlockCopy(headBytes, 0, bytes, 0, headBytes.Length);
			Buffer.BlockCopy(frame.Body, 0, bytes, headBytes.Length, frame.Body.Length);
			return bytes;
		}

		private string Escape(string text)
		{
			if (text.IndexOfAny(new[] { '\\', '\n', '\r', ':' }) < 0)
			{
				return text;
			}
			var sb = new StringBuilder(text.Length + 8);
			foreach (var c in text)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case ':': sb.Append("\\c"); break;
					case '\r':
						sb.Append(Version == "1.1" ? "\r" : "\\r");
						break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		private static string Unescape(string text)
		{
			if (text.IndexOf('\\') < 0)
			{
				return text;
			}
			var sb = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				var c = text[i];
				if (c != '\\' || i + 1 == text.Length)
				{
					sb.Append(c);
					continue;
				}
				var next = text[++i];
				switch (next)
				{
					case '\\': sb.Append('\\'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 'c': sb.Append(':'); break;
					default: sb.Append('\\').Append(next); break;
				}
			}
			return sb.ToString();
		}

		private sealed class ReceiptWaiter
		{
			public readonly ManualResetEventSlim Done = new ManualResetEventSlim(false);
			public volatile Exception Error;

			public void Complete(Exception error)
			{
				if (!Done.IsSet)
				{
					Error = error;
					Done.Set();
				}
			}
		}
	}
}
