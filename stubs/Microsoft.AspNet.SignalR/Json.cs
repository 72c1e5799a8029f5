// Stand-in for the ASP.NET SignalR 2 server (not usable here), written for IXREMEX from its callers:
// the JSON written and read by the SignalR 2 protocol, with serializer settings of its own.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR
{
    internal static class Json
    {
        // Own settings, so that the site's JsonConvert.DefaultSettings do not change the wire format.
        public static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
        });

        public static string Quote(string value) => JsonConvert.ToString(value);

        /// <summary>{"H":hub,"M":method,"A":[args]}: a hub method call sent to clients.</summary>
        public static string HubMessage(string hub, string method, object[] args)
        {
            return Write(w =>
            {
                w.WriteStartObject();
                w.WritePropertyName("H");
                w.WriteValue(hub);
                w.WritePropertyName("M");
                w.WriteValue(method);
                w.WritePropertyName("A");
                w.WriteStartArray();
                foreach (var arg in args ?? new object[0]) Serializer.Serialize(w, arg);
                w.WriteEndArray();
                w.WriteEndObject();
            });
        }

        /// <summary>An object of the given name/value pairs (values serialized as they are).</summary>
        public static string Object(params KeyValuePair<string, object>[] members)
        {
            return Write(w =>
            {
                w.WriteStartObject();
                foreach (var member in members)
                {
                    w.WritePropertyName(member.Key);
                    Serializer.Serialize(w, member.Value);
                }
                w.WriteEndObject();
            });
        }

        public static KeyValuePair<string, object> Member(string name, object value) => new KeyValuePair<string, object>(name, value);

        public static JToken Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        public static object Convert(JToken token, Type type) =>
            token == null || token.Type == JTokenType.Null ? (type.IsValueType ? Activator.CreateInstance(type) : null) : token.ToObject(type, Serializer);

        private static string Write(Action<JsonTextWriter> write)
        {
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(text)) write(writer);
            return text.ToString();
        }
    }
}
