// Stand-in for Apache.NMS / Apache.NMS.ActiveMQ (not served here), written for IXREMEX from its callers:
// text messages and their property map, built from and turned into STOMP frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Apache.NMS.ActiveMQ
{
	internal sealed class TextMessage : ITextMessage
	{
		// Headers that belong to the frame or to the JMS message header, not to the application properties.
		private static readonly HashSet<string> ReservedHeaders = new HashSet<string>(StringComparer.Ordinal)
		{
			"message-id", "destination", "subscription", "ack", "id", "receipt", "transaction", "content-length",
			"content-type", "transformation", "expires", "priority", "timestamp", "persistent", "redelivered",
			"correlation-id", "reply-to", "type",
		};

		private readonly PrimitiveMap _properties = new PrimitiveMap();

		public TextMessage(string text)
		{
			Text = text;
		}

		public string Text { get; set; }

		public IPrimitiveMap Properties => _properties;

		public string NMSMessageId { get; private set; }

		/// <summary>The MESSAGE frame's "ack" header (STOMP 1.2).</summary>
		internal string AckId { get; private set; }

		internal string Subscription { get; private set; }

		/// <summary>True for header names a property must not take on a SEND frame.</summary>
		internal static bool IsReservedHeader(string name)
		{
			return name == "destination" || name == "content-length" || name == "content-type" || name == "receipt"
				|| name == "transaction" || name == "transformation" || name == "message-id" || name == "subscription"
				|| name == "ack" || name == "id" || name.Length == 0;
		}

		public static TextMessage FromFrame(StompFrame frame)
		{
			var message = new TextMessage(new UTF8Encoding(false).GetString(frame.Body))
			{
				NMSMessageId = frame["message-id"],
				AckId = frame["ack"],
				Subscription = frame["subscription"],
			};
			foreach (var header in frame.Headers)
			{
				if (!ReservedHeaders.Contains(header.Key) && !message._properties.Contains(header.Key))
				{
					message._properties[header.Key] = header.Value;
				}
			}
			return message;
		}

		public override string ToString()
		{
			return "TextMessage " + NMSMessageId + ": " + Text;
		}
	}

	internal sealed class PrimitiveMap : IPrimitiveMap
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);

		public object this[string key]
		{
			get => _values.TryGetValue(key, out var value) ? value : null;
			set
			{
				if (key == null)
				{
					throw new ArgumentNullException(nameof(key));
				}
				if (value == null)
				{
					_values.Remove(key);
					return;
				}
				if (!(value is string) && !value.GetType().IsPrimitive)
				{
					throw new NMSException("Property '" + key + "' must be a string or a primitive value, not " + value.GetType().Name + ".");
				}
				_values[key] = value;
			}
		}

		public int Count => _values.Count;

		public ICollection Keys => _values.Keys.ToList();

		public bool Contains(object key)
		{
			return key != null && _values.ContainsKey(key.ToString());
		}

		public void Remove(object key)
		{
			if (key != null)
			{
				_values.Remove(key.ToString());
			}
		}

		public void Clear()
		{
			_values.Clear();
		}

		public string GetString(string key)
		{
			var value = this[key];
			return value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		public void SetString(string key, string value)
		{
			this[key] = value;
		}
	}
}
