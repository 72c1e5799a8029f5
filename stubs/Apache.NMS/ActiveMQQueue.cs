// Stand-in for Apache.NMS / Apache.NMS.ActiveMQ (not served here), written for IXREMEX from its callers:
// a queue destination; "name?consumer.prefetchSize=1"-style options are read off the name as ActiveMQ does.
using System;
using System.Collections.Generic;

namespace Apache.NMS.ActiveMQ.Commands
{
	public class ActiveMQQueue : IQueue
	{
		public ActiveMQQueue(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentException("A queue needs a name.", nameof(name));
			}
			var text = name.Trim();
			if (text.StartsWith("queue://", StringComparison.OrdinalIgnoreCase))
			{
				text = text.Substring("queue://".Length);
			}
			var options = new Dictionary<string, string>(StringComparer.Ordinal);
			int question = text.IndexOf('?');
			if (question >= 0)
			{
				foreach (var pair in text.Substring(question + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
				{
					int equals = pair.IndexOf('=');
					var key = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
					options[key] = equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1));
				}
				text = text.Substring(0, question);
			}
			QueueName = text;
			Options = options;
		}

		/// <summary>The physical queue name, without options.</summary>
		public string QueueName { get; }

		/// <summary>The options given after '?' in the name (e.g. consumer.prefetchSize).</summary>
		public IReadOnlyDictionary<string, string> Options { get; }

		public override string ToString()
		{
			return "queue://" + QueueName;
		}

		public override bool Equals(object obj)
		{
			return obj is ActiveMQQueue other && other.QueueName == QueueName;
		}

		public override int GetHashCode()
		{
			return QueueName.GetHashCode();
		}
	}
}
