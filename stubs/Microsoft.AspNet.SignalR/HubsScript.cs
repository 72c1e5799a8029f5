// Stand-in for the ASP.NET SignalR 2 server (not usable here), written for IXREMEX from its callers:
// the ~/signalr/hubs script, which gives pages $.connection.hub and one proxy per hub
// ($.connection.notificationService, with .client handlers bound at start and .server methods that invoke).
using System;
using System.Linq;
using System.Text;

namespace Microsoft.AspNet.SignalR
{
    internal static class HubsScript
    {
        private static readonly object Sync = new object();
        private static string _hubs;

        public static string Build(string url)
        {
            return Template.Replace("__URL__", Json.Quote(url)).Replace("__HUBS__", Hubs());
        }

        private static string Hubs()
        {
            lock (Sync)
            {
                if (_hubs != null) return _hubs;
                var json = new StringBuilder("[");
                foreach (var hub in HubRegistry.All.OrderBy(h => h.Key, StringComparer.Ordinal))
                {
                    if (json.Length > 1) json.Append(',');
                    var methods = HubRegistry.Methods(hub.Value).Select(m => Json.Quote(m.Name)).Distinct();
                    json.Append("{\"name\":").Append(Json.Quote(hub.Key)).Append(",\"methods\":[").Append(string.Join(",", methods)).Append("]}");
                }
                return _hubs = json.Append(']').ToString();
            }
        }

        private const string Template = @"/* SignalR hub proxies (stand-in server) */
(function ($, window) {
    ""use strict"";
    if (typeof ($.signalR) !== ""function"") {
        throw new Error(""SignalR: load the jQuery SignalR client before ~/signalr/hubs."");
    }
    var signalR = $.signalR, hubs = __HUBS__;
    function camel(name) { return name.charAt(0).toLowerCase() + name.slice(1); }
    function bindClients(connection) {
        $.each(connection.proxies, function (key, proxy) {
            var bound = proxy._clientBound || (proxy._clientBound = {});
            $.each(proxy.client || {}, function (name, fn) {
                if (typeof fn !== ""function"" || bound[name] === fn) { return; }
                if (bound[name]) { proxy.off(name, bound[name]); }
                proxy.on(name, fn);
                bound[name] = fn;
            });
        });
    }
    signalR.hub = $.hubConnection(__URL__, { useDefaultPath: false });
    // Runs before the client computes which hubs the connection subscribes to.
    signalR.hub.starting(function () { bindClients(signalR.hub); });
    $.each(hubs, function (i, hub) {
        var proxy = signalR.hub.createHubProxy(hub.name);
        proxy.client = {};
        proxy.server = {};
        $.each(hub.methods, function (j, method) {
            proxy.server[camel(method)] = function () {
                return proxy.invoke.apply(proxy, [method].concat($.makeArray(arguments)));
            };
        });
        signalR[camel(hub.name)] = proxy;
    });
}(window.jQuery, window));
";
    }
}
