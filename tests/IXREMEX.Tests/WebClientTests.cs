/*
 * Drives the web site over HTTP at a fixed local address and uses the management service proxy to
 * set up data. NewInstances creates a service through the site's own endpoint, then registers a
 * report service, its hardware and one instance per requested status through the proxy. Send adds
 * samples dated some seconds back and valued by that number of seconds. Tests then fetch pages and
 * JSON endpoints with WebClient and check HTML fragments, JSON fields and error responses.
 * Listener connects to the NotificationService hub and buffers what the site pushes, so tests can
 * wait for a given notification.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.Services;
using IXREMEX.WebClient.Communication;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using Xunit;
using static IXREMEX.ManagementService.Contracts.DataContracts.ServiceStatusTypeDataContract;

namespace IXREMEX.Tests
{
    /// <summary>
    /// The web client's pages, JSON endpoints and hub, asked through the site the way a browser asks them
    /// (routes, Windsor controller factory, model binding, views), over the management service of the collection.
    /// </summary>
    [Collection("management")]
    public class WebClientTests : IClassFixture<WebSiteFixture>
    {
        /// <summary>
        /// The address the site fixture must serve the site on; every request is built on it.
        /// </summary>
        private const string Site = "http://127.0.0.1:8080";
        private readonly IManagementService _soap;

        /// <summary>
        /// Only the management proxy is kept; the site is reached through Site.
        /// </summary>
        public WebClientTests(ManagementServiceFixture management, WebSiteFixture site)
        {
            _soap = management.Soap();
        }

        /// <summary>
        /// DownloadString throws WebException on an error status, which the tests use to check that
        /// a request is refused.
        /// </summary>
        private static string Get(string path)
        {
            using (var client = new System.Net.WebClient())
            {
                return client.DownloadString(Site + path);
            }
        }

        /// <summary>
        /// Sends body as a form by default; the JSON endpoints pass application/json as
        /// contentType.
        /// </summary>
        private static string Post(string path, string body, string contentType = "application/x-www-form-urlencoded")
        {
            using (var client = new System.Net.WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = contentType;
                return client.UploadString(Site + path, body);
            }
        }

        /// <summary>Posts a form the way a page's script does: with the page's anti-forgery token and cookie.</summary>
        private static string PostFromPage(string page, string path, string form)
        {
            using (var client = new System.Net.WebClient())
            {
                // The token is the value of the page's hidden __RequestVerificationToken input,
                // found by a pattern that expects name, type and value in that order. The token
                // and the cookie must come from the same response, so this client fetches the page
                // and then posts. form must already be URL-encoded; only the token is escaped
                // here.
                var token = Regex.Match(client.DownloadString(Site + page), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
                // ResponseHeaders still hold the headers of the page fetch, and only the
                // anti-forgery cookie's name=value pair is kept, cut at the first ';' or ','. If
                // that response sets no cookie, the header is null and Regex.Match throws.
                client.Headers[HttpRequestHeader.Cookie] = Regex.Match(client.ResponseHeaders[HttpResponseHeader.SetCookie], "__RequestVerificationToken[^=]*=[^;,]*").Value;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(Site + path, form + "&__RequestVerificationToken=" + Uri.EscapeDataString(token));
            }
        }

        private static JToken Json(string json)
        {
            return JToken.Parse(json);
        }

        /// <summary>A service created through the site, with one instance of each given status on a new report service.</summary>
        private (int Service, int[] Instances) NewInstances(string name, params ServiceStatusTypeDataContract[] statuses)
        {
            // The site answers with JSON whose ServiceInstancePath ends with the new service's id,
            // taken from the last path segment.
            var created = Json(Post("/Service/CreateService", "Name=" + name));
            Assert.True((bool)created["Success"]);
            var service = int.Parse(((string)created["ServiceInstancePath"]).Split('/').Last());
            // Each call registers a new report service. Its hardware, 2 cores named "web cpu", is
            // what the instance page test looks for.
            var report = _soap.RegisterReportService();
            _soap.SendHardwareConfiguration(new HardwareConfigurationContract { ReportServiceId = report.ReportServiceId, CpuName = "web cpu", CpuCores = 2, TotalMemory = 1024 });
            // One instance per status, all on that report service. The statuses are then reported
            // in one batch, matched to the instances by position.
            var instances = statuses.Select(x => _soap.RegisterServiceInstance(new ServiceInstanceContract { ServiceId = service, ReportServiceId = report.ReportServiceId }).InstanceId).ToArray();
            _soap.ReportServiceInstanceStatus(instances.Select((id, i) => new ServiceInstanceStatusContract { InstanceId = id, Status = statuses[i] }).ToList());
            return (service, instances);
        }

        /// <summary>Sends one sample a given number of seconds ago (valued by that number; logs say "log N").</summary>
        private void Send(int instance, MetricDataTypeContract type, params int[] secondsAgo)
        {
            // All samples share one now, so they are spaced by exactly the given seconds.
            var now = DateTime.UtcNow;
            _soap.SendMetricData(secondsAgo.Select(s => new ServiceInstanceMetricDataContract
            {
                ServiceInstanceId = instance,
                MetricData = type == MetricDataTypeContract.Log
                    ? (MetricDataContract)new LogMetricDataContract { Date = now.AddSeconds(-s), TypeContract = type, Message = "log " + s, LogLevelType = LogLevelTypeContract.Error }
                    : new NumericMetricDataContract { Date = now.AddSeconds(-s), TypeContract = type, Value = s }
            }).ToList());
        }

        /// <summary>
        /// Uses the sortable "s" format without an offset, for dateFrom and dateTo; Day(-1) to
        /// Day(1) spans the two days around now.
        /// </summary>
        private static string Day(int days)
        {
            return DateTime.UtcNow.AddDays(days).ToString("s");
        }

        /// <summary>A client of the site's NotificationService hub, keeping what it is sent.</summary>
        private sealed class Listener : IDisposable
        {
            /// <summary>
            /// Each Listener has its own connection, so two listeners act as two separate clients.
            /// </summary>
            private readonly HubConnection _connection = new HubConnection(Site);
            private readonly BlockingCollection<string> _received = new BlockingCollection<string>();

            public Listener()
            {
                Hub = _connection.CreateHubProxy("NotificationService");
                // Each push is stored as one string, "type: message" for receive and "type ->
                // state" for changeLabel, which are the forms the tests compare against.
                Hub.On<string, string>("receive", (message, type) => _received.Add(type + ": " + message));
                Hub.On<string, string>("changeLabel", (type, state) => _received.Add(type + " -> " + state));
                // Waiting for Start means the connection is up before the test triggers anything,
                // so pushes made afterwards are not missed.
                _connection.Start().Wait();
            }

            public IHubProxy Hub { get; }

            /// <summary>
            /// Consumes messages until one equals expected, dropping those that don't match. Each
            /// wait lasts up to 30 seconds, so it returns false once 30 seconds pass with nothing
            /// new.
            /// </summary>
            public bool Receives(string expected)
            {
                string message;
                while (_received.TryTake(out message, 30000))
                {
                    if (message == expected)
                    {
                        return true;
                    }
                }
                return false;
            }

            public void Dispose()
            {
                _connection.Dispose();
            }
        }

        [Fact]
        public void WebPagesShowTheStoredServiceItsInstancesMetricsAndHardware()
        {
            // The "N" format gives 32 hex digits without hyphens, making the name unique and
            // usable in URLs.
            var name = "pages" + Guid.NewGuid().ToString("N");
            var (service, instances) = NewInstances(name, Running);
            Send(instances[0], MetricDataTypeContract.Cpu, 1);
            ManagementServiceClient.CreateService(new ServiceContract { Name = "" }); // the REST API takes an empty name
            // The navigation bar is expected to show the empty-named service as "(no name)".
            Assert.Contains("(no name)", Get("/Web/NavigationBar"));
            Assert.Contains(name, Get("/Web/NavigationBar"));
            Assert.Contains(name, Get("/"));
            Assert.Contains(name, Get("/Web/Service"));
            var page = Get("/Web/Service/" + service);
            // The test expects the instance link under /Web/ServiceIntance/, the route used
            // throughout these tests.
            Assert.Contains("/Web/ServiceIntance/" + instances[0], page);
            // Expected on the service page once the instance has a Cpu sample.
            Assert.Contains("data-type=\"Cpu\"", page);
            // Matches the hardware that NewInstances sends.
            Assert.Contains("web cpu, 2 cores", Get("/Web/ServiceIntance/" + instances[0]));
            Assert.Contains("/Service/CreateService", Get("/Web/NewService"));
            Assert.Contains(name, Get("/Web/ServiceConfiguration/" + service));
            Assert.Contains(name, Get("/Web/ServiceInstanceConfiguration/" + instances[0]));
        }

        [Fact]
        public void ServiceEndpointsCreateServicesAndAnswerForAllTheirInstances()
        {
            // An empty name comes back as a validation error in Errors rather than as a created
            // service.
            Assert.Equal("The Name field is required.", (string)Json(Post("/Service/CreateService", "Name="))["Errors"].Single());
            var (service, instances) = NewInstances("service", Running, Running);
            Send(instances[0], MetricDataTypeContract.Cpu, 5);
            Send(instances[1], MetricDataTypeContract.Cpu, 5);
            Send(instances[1], MetricDataTypeContract.Log, 4);
            // With a range from a day back to a day forward and gaps removed, there is one point
            // per instance's Cpu sample, two in all.
            Assert.Equal(2, Json(Get($"/Service/PastChartMetricData?metricType=Cpu&serviceId={service}&dateFrom={Day(-1)}&dateTo={Day(1)}&removeGaps=true")).Count());
            // The service's single log, from instances[1]. In the tuple, Item1 is the message,
            // Item3 the level and Item4 the instance id as a string.
            var log = Json(Get("/Service/LogData?serviceId=" + service)).Single();
            Assert.Equal(new[] { "log 4", "Error", instances[1].ToString() }, new[] { log["Item1"], log["Item3"], log["Item4"] }.Select(x => (string)x));
            // A plain GET of ChangeStatus fails and the status stays Running. The post from the
            // service page, carrying the anti-forgery token, stops the service.
            Assert.Throws<WebException>(() => Get($"/Service/ChangeStatus?serviceId={service}&operation=Stop"));
            Assert.Equal("Running", (string)Json(Get("/Service/Status?serviceId=" + service))["StatusText"]);
            Assert.True((bool)Json(PostFromPage("/Web/Service/" + service, "/Service/ChangeStatus", $"serviceId={service}&operation=Stop"))["ChangeStatusResult"]);
            Assert.Equal("Stopped", (string)Json(Get("/Service/Status?serviceId=" + service))["StatusText"]);
        }

        [Fact]
        public void ServiceInstanceEndpointsAnswerForTheirInstanceOnly()
        {
            var (_, instances) = NewInstances("instance", Running, Running);
            var id = instances[0];
            // Samples 3 and 2 seconds back on this instance, plus one on the other instance, which
            // must not show up here.
            Send(id, MetricDataTypeContract.Cpu, 3, 2);
            Send(instances[1], MetricDataTypeContract.Cpu, 2);
            Send(id, MetricDataTypeContract.Log, 1);
            // The instance chart is expected to return just its two samples, oldest first, even
            // with removeGaps=false. Its JSON names are lower-case, unlike those of the service
            // endpoints.
            var chart = Json(Get($"/ServiceInstance/ChartMetricData?metricType=Cpu&serviceInstanceId={id}&removeGaps=false"));
            Assert.Equal(new[] { 3.0, 2.0 }, chart.Select(x => (double)x["value"]));
            Assert.Equal(2, Json(Get($"/ServiceInstance/PastChartMetricData?metricType=Cpu&serviceInstanceId={id}&dateFrom={Day(-1)}&dateTo={Day(1)}&removeGaps=true")).Count());
            var log = Json(Get("/ServiceInstance/LogData?serviceInstanceId=" + id)).Single();
            Assert.Equal("log 1 Error", (string)log["message"] + " " + (string)log["type"]);
            // As for services, a GET is refused, and only the token-bearing post from the instance
            // page stops the instance.
            Assert.Throws<WebException>(() => Get($"/ServiceInstance/ChangeStatus?serviceInstanceId={id}&operation=Stop"));
            Assert.Equal("Running", (string)Json(Get("/ServiceInstance/Status?serviceInstanceId=" + id))["statusString"]);
            Assert.True((bool)Json(PostFromPage("/Web/ServiceIntance/" + id, "/ServiceInstance/ChangeStatus", $"serviceInstanceId={id}&operation=Stop"))["success"]);
            Assert.Equal("Stopped", (string)Json(Get("/ServiceInstance/Status?serviceInstanceId=" + id))["statusString"]);
        }

        [Fact]
        public void AlarmPagesShowTheInstanceAndSubmitSavesOnlyAChosenConfiguration()
        {
            var (service, instances) = NewInstances("alarms", Running);
            var id = instances[0];
            // The alarm pages are checked by fixed text. The tree configuration form is expected
            // to have at least eight metric rows, since index 7 must be present.
            Assert.Contains("Choose a service", Get("/AlarmWeb/Dashboard"));
            Assert.Contains($"Instance {id} of service", Get("/AlarmWeb/Service/" + id));
            Assert.Contains("No tree yet.", Get("/AlarmWeb/Tree/" + id));
            Assert.Contains("Notifications of instance", Get("/AlarmWeb/Notifications/" + id));
            Assert.Contains("MetricValueTypes[7].IsSelected", Get("/AlarmWeb/TreeConfiguration?serviceInstanceId=" + id));
            // The form names the instance, algorithm 1, the DayOfWeek computed metric as selected
            // and Cpu as the only metric. Cpu's IsSelected is left open and appended below as
            // false or true.
            var form = $"ServiceInstance.InstanceId={id}&ServiceInstance.ServiceId={service}&TreeAlgorithm=1&ComputedMetricValueTypes[0].ComputedMetricDataType=DayOfWeek"
                + "&ComputedMetricValueTypes[0].IsSelected=true&MetricValueTypes[0].MetricDataType=Cpu&MetricValueTypes[0].IsSelected=";
            // The listener connects before the first Submit so that the hub warning is caught.
            using (var listener = new Listener())
            {
                // With no metric selected, the tree configuration page comes back and a danger
                // notice goes out on the hub.
                Assert.Contains("<title>IXREMEX - Tree configuration</title>", Post("/AlarmWeb/Submit", form + "false"));
                Assert.True(listener.Receives("danger: You can not save empty configuration."));
            }
            // With Cpu selected, the save goes through and the instance's alarm page is returned.
            Assert.Contains($"Instance {id} of service", Post("/AlarmWeb/Submit", form + "true"));
        }

        [Fact]
        public void AlarmServiceMarksListsAndRemovesIntervalsSavesTreesAndPushesToTheHub()
        {
            var id = NewInstances("intervals", Running).Instances[0];
            // at(m) gives the time m − 3 minutes from now. The window therefore runs from three
            // minutes ago to one minute ago, and the two one-minute intervals, Ok then Error, meet
            // at at(1).
            Func<int, string> at = minutes => DateTime.UtcNow.AddMinutes(minutes - 3).ToString("s");
            var mark = $"{{\"ServiceInstanceId\":{id},\"Start\":\"{at(0)}\",\"End\":\"{at(2)}\",\"Intervals\":["
                + $"{{\"Start\":\"{at(0)}\",\"End\":\"{at(1)}\",\"Label\":\"Ok\"}},{{\"Start\":\"{at(1)}\",\"End\":\"{at(2)}\",\"Label\":\"Error\"}}]}}";
            // MarkIntervals answers with the JSON literal true.
            Assert.Equal("true", Post("/AlarmService/MarkIntervals", mark, "application/json"));
            var intervals = Json(Get($"/AlarmService/GetIntervals?id={id}&last=true"));
            Assert.Equal(new[] { "Ok", "Error" }, intervals.Select(x => (string)x["LabelName"]));
            // Removing the first listed interval by its id leaves only the Error one.
            Post("/AlarmService/RemoveInterval", "id=" + intervals[0]["Id"]);
            Assert.Equal("Error", (string)Json(Get($"/AlarmService/GetIntervals?id={id}&last=true")).Single()["LabelName"]);
            // The repeated metricTypes fields bind to a list of two metric types.
            Assert.Equal("true", Post("/AlarmService/SaveConfiguration", $"serviceInstanceId={id}&algorithm=ID3Learning&metricTypes=Cpu&metricTypes=ThreadCount"));
            Assert.Equal(id, (int)Json(Get("/AlarmService/GetLatestNotifications?serviceInstanceId=" + id))["ServiceInstanceId"]);
            // A new instance with no marked intervals: asking for its tree fails, and the hub gets
            // a danger notice.
            var untagged = NewInstances("untagged", Running).Instances[0];
            using (var listener = new Listener())
            {
                Assert.Equal("false", Post("/AlarmService/SendMessageToClient", "ServiceInstanceId=" + untagged));
                Assert.True(listener.Receives("danger: Not enough tagged metric values to create a tree. Try to tag some first..."));
            }
        }

        [Fact]
        public void ConfigurationItemsAreSavedAndReadBackWithTheirTypes()
        {
            var (service, instances) = NewInstances("configuration", Running);
            // One item of each type. note has an empty value, to check that empty text survives,
            // and since carries no time zone.
            const string items = "[{\"Name\":\"retries\",\"Value\":\"3\",\"Type\":\"int\"},{\"Name\":\"ratio\",\"Value\":\"0.5\",\"Type\":\"float\"},"
                + "{\"Name\":\"mode\",\"Value\":\"fast\",\"Type\":\"text\"},{\"Name\":\"note\",\"Value\":\"\",\"Type\":\"text\"},{\"Name\":\"since\",\"Value\":\"2020-01-02T03:04:05\",\"Type\":\"date\"}]";
            // The same items are saved for the service and for its instance, and each save is
            // answered with true.
            Assert.Equal("true", Post("/Service/ConfigurationData", $"{{\"Id\":{service},\"Items\":{items}}}", "application/json"));
            Assert.Equal("true", Post("/ServiceInstance/ConfigurationData", $"{{\"Id\":{instances[0]},\"Items\":{items}}}", "application/json"));
            foreach (var path in new[] { "/Service/ConfigurationData?serviceId=" + service, "/ServiceInstance/ConfigurationData?serviceInstanceId=" + instances[0] })
            {
                var saved = Json(Get(path)).ToDictionary(x => (string)x["Name"]);
                // Each item comes back with its type, and with its value in the JSON type that
                // fits it.
                Assert.Equal(new[] { "int", "float", "text", "date" }, new[] { "retries", "ratio", "mode", "since" }.Select(x => (string)saved[x]["Type"]));
                Assert.Equal(3, (int)saved["retries"]["Value"]);
                Assert.Equal(0.5, (double)saved["ratio"]["Value"]);
                Assert.Equal("fast", (string)saved["mode"]["Value"]);
                Assert.Equal("", (string)saved["note"]["Value"]);
                // The expected value reads the zone-less date as local time. Both sides are
                // compared in UTC, so the check doesn't depend on how the site's JSON marks the
                // zone.
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local).ToUniversalTime(), ((DateTime)saved["since"]["Value"]).ToUniversalTime());
            }
        }

        [Fact]
        public void ChartDataLeavesOutTheSecondsWithoutSamplesOnlyWhenAskedTo()
        {
            var (service, instances) = NewInstances("gaps", Running);
            // Samples 10, 8 and 7 seconds back.
            Send(instances[0], MetricDataTypeContract.Cpu, 10, 8, 7);
            var chart = $"/Service/ChartMetricData?metricType=Cpu&serviceId={service}&removeGaps=";
            var withGaps = Json(Get(chart + "false"));
            // Without gap removal the chart gives 100 points, 97 of them empty, so each sample
            // sits in its own point. With gaps removed, only the three values are left, oldest
            // first.
            Assert.Equal(100, withGaps.Count());
            Assert.Equal(97, withGaps.Count(x => x["Item1"].Type == JTokenType.Null));
            Assert.Equal(new[] { 10.0, 8.0, 7.0 }, Json(Get(chart + "true")).Select(x => (double)x["Item1"]));
        }

        [Fact]
        public void StatusTextCountsTheInstancesOfEachStatusOnlyWhenThereAreSeveralStatuses()
        {
            // Running, Stopped, Running: with more than one status, the text counts each status,
            // in the order shown.
            var status = Json(Get("/Service/Status?serviceId=" + NewInstances("statuses", Running, Stopped, Running).Service));
            Assert.Equal("Running (2), Stopped (1)", (string)status["StatusText"]);
            Assert.True((bool)status["HasStartedService"] && (bool)status["HasStoppedServices"]);
            // When every instance is Running, the text is the bare status with no count.
            status = Json(Get("/Service/Status?serviceId=" + NewInstances("running", Running, Running).Service));
            Assert.Equal("Running", (string)status["StatusText"]);
            Assert.True((bool)status["HasRunningServices"] && !(bool)status["HasStoppedServices"]);
        }

        [Fact]
        public void HubSendAndChangeLabelReachEveryConnectedClient()
        {
            using (var listener = new Listener())
            using (var sender = new Listener())
            {
                // The sender's calls reach the other client. Receive takes the type first, so the
                // stored string is "warning: disk almost full".
                sender.Hub.Invoke("Send", "disk almost full", "warning").Wait();
                Assert.True(listener.Receives("warning: disk almost full"));
                // The test expects the label type to arrive lower-cased, with "Danger" becoming
                // "danger".
                sender.Hub.Invoke("ChangeLabel", "Danger", "Error").Wait();
                Assert.True(listener.Receives("danger -> Error"));
            }
        }
    }
}
