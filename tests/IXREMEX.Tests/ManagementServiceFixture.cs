/*
 * Starts the management service for the "management" collection and gives tests helpers to reach
 * it. Soap builds a new SOAP channel on each call. NewInstance registers a report service, its
 * hardware, a service and an instance, in that order, because each step uses the id from an
 * earlier one. Sample builds one numeric metric contract, and Dispose kills only a process this
 * fixture started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.Services;
using IXREMEX.WebClient.Communication;
using Xunit;

namespace IXREMEX.Tests
{
    /// <summary>
    /// Starts the management service from its build output (unless it already runs) for the tests of one collection.
    /// </summary>
    public class ManagementServiceFixture : IDisposable
    {
        private readonly Process _process;

        public ManagementServiceFixture()
        {
            // If port 8702 already accepts connections, no process is started and _process stays
            // null, so Dispose leaves the running service alone.
            if (PortOpen(8702))
            {
                return;
            }
            var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/IXREMEX.ManagementService/bin/Debug/IXREMEX.ManagementService.exe"));
            _process = Process.Start(new ProcessStartInfo("mono", exe) { WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = false });
            // Waits at most 60 × 500 ms = 30 s, then goes on whether or not the port opened.
            for (var i = 0; i < 60 && !PortOpen(8702); i++)
            {
                Thread.Sleep(500);
            }
        }

        public IManagementService Soap()
        {
            // 67108864 is 64 × 1024 × 1024 bytes, far above the binding's default message size
            // limit of 65536 bytes.
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 67108864 };
            return new ChannelFactory<IManagementService>(binding, "http://127.0.0.1:8701/ManagementService").CreateChannel();
        }

        public ServiceInstanceContract NewInstance(string name = "service")
        {
            var soap = Soap();
            // Every call registers a new report service, so each instance gets its own report
            // service id and hardware record.
            var report = soap.RegisterReportService();
            soap.SendHardwareConfiguration(new HardwareConfigurationContract { ReportServiceId = report.ReportServiceId, CpuName = "cpu", CpuCores = 4, TotalMemory = 2048 });
            var service = ManagementServiceClient.CreateService(new ServiceContract { Name = name });
            return soap.RegisterServiceInstance(new ServiceInstanceContract { ServiceId = service.Id, ReportServiceId = report.ReportServiceId });
        }

        /// <summary>
        /// custom stays null for standard metrics. It carries a custom metric's unique identifier
        /// only when one is given.
        /// </summary>
        public static ServiceInstanceMetricDataContract Sample(int instanceId, MetricDataTypeContract type, DateTime date, double value, string custom = null)
        {
            return new ServiceInstanceMetricDataContract
            {
                ServiceInstanceId = instanceId,
                MetricData = new NumericMetricDataContract { Date = date, TypeContract = type, Value = value, CustomMetricUniqueIdentifier = custom }
            };
        }

        public static bool PortOpen(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (_process != null && !_process.HasExited)
            {
                _process.Kill();
            }
        }
    }

    [CollectionDefinition("management")]
    public class ManagementCollection : ICollectionFixture<ManagementServiceFixture>
    {
    }
}
