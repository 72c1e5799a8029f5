/*
 * Extends the webHttp behavior with a custom operation selector, plus a configuration element that
 * lets a config file attach the behavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace IXREMEX.ManagementService
{
    /// <summary>
    /// webHttp behavior whose operation selector tells "/service" from "/service?serviceId={serviceId}":
    /// of the templates matching a request, the one whose query variables the request holds wins.
    /// </summary>
    public class WebHttpQueryBehavior : WebHttpBehavior
    {
        protected override WebHttpDispatchOperationSelector GetOperationSelector(ServiceEndpoint endpoint)
        {
            return new QuerySelector(endpoint);
        }

        private class QuerySelector : WebHttpDispatchOperationSelector
        {
            /// <summary>
            /// The endpoint address that each template is matched against.
            /// </summary>
            private readonly Uri _baseAddress;
            /// <summary>
            /// One tuple per operation holding the HTTP method, the parsed template and the
            /// operation name.
            /// </summary>
            private readonly List<Tuple<string, UriTemplate, string>> _operations = new List<Tuple<string, UriTemplate, string>>();

            public QuerySelector(ServiceEndpoint endpoint) : base(endpoint)
            {
                _baseAddress = endpoint.Address.Uri;
                foreach (var operation in endpoint.Contract.Operations)
                {
                    // Only WebInvoke attributes on the synchronous method are read, so an
                    // operation marked only with WebGet or declared only asynchronously is not
                    // listed; every IClientService operation uses WebInvoke.
                    var invoke = operation.SyncMethod.GetCustomAttributes(typeof(WebInvokeAttribute), true).Cast<WebInvokeAttribute>().FirstOrDefault();
                    if (invoke != null)
                    {
                        _operations.Add(Tuple.Create(invoke.Method, new UriTemplate(invoke.UriTemplate), operation.Name));
                    }
                }
            }

            protected override string SelectOperation(ref Message message, out bool uriMatched)
            {
                var method = ((HttpRequestMessageProperty)message.Properties[HttpRequestMessageProperty.Name]).Method;
                var to = message.Headers.To;
                // Each query variable adds 1 if the request holds it and subtracts 1 if not. For
                // GET "/service?serviceId=5", "/service" scores 0 and the serviceId template
                // scores 1 and wins. For a bare "/service", the serviceId template still matches
                // but scores -1, so "/service" wins. On a tie the earlier operation wins, because
                // the ordering is stable.
                var best = _operations
                    .Where(x => x.Item1 == method)
                    .Select(x => new { Operation = x, Match = x.Item2.Match(_baseAddress, to) })
                    .Where(x => x.Match != null)
                    .OrderByDescending(x => x.Operation.Item2.QueryValueVariableNames.Sum(name => x.Match.QueryParameters[name] != null ? 1 : -1))
                    .FirstOrDefault();
                // When no template matches the method and address, the base selector decides,
                // including how an unmatched request is answered.
                if (best == null)
                {
                    return base.SelectOperation(ref message, out uriMatched);
                }
                // Reports a match so the dispatcher runs the chosen operation instead of answering
                // that no endpoint was found.
                uriMatched = true;
                // Stores the match under the property that webHttp formatters read to fill
                // operation parameters from template variables; without it, parameters such as
                // serviceId would not be bound.
                message.Properties["UriTemplateMatchResults"] = best.Match;
                return best.Operation.Item3;
            }
        }
    }

    /// <summary>
    /// Lets a config file register and attach WebHttpQueryBehavior as a behavior extension.
    /// </summary>
    public class WebHttpQueryElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get { return typeof(WebHttpQueryBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new WebHttpQueryBehavior();
        }
    }
}
