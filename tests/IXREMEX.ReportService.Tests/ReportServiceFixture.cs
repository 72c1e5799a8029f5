/*
 * Provides one running report service for the "report" collection. The constructor first launches
 * the management service under mono and polls port 8702 until it accepts connections. It then
 * calls ServiceBase's protected OnStart by reflection, pauses the default Quartz scheduler and
 * waits for any job already running to finish. Last, it builds a WCF channel to the report service
 * on port 8703. Dispose calls OnStop and kills the management process if it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using IXREMEX.ReportService.Contracts.Services;
using Quartz.Impl;
using Xunit;

namespace IXREMEX.ReportService.Tests
{
    /// <summary>
    /// Starts the management service from its build output, then the report service in this process as mono-service
    /// does (OnStart in the output folder), with its scheduled jobs paused so that the tests run the jobs themselves.
    /// </summary>
    public class ReportServiceFixture : IDisposable
    {
        private readonly Process _management;
        private readonly ServiceBase _service = new ReportWinService();

        public IReportService Report { get; }

        public ReportServiceFixture()
        {
            // The relative path below, and the service started next, resolve against the test
            // build output only after this step.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var exe = Path.GetFullPath("../../../../src/IXREMEX.ManagementService/bin/Debug/IXREMEX.ManagementService.exe");
            _management = Process.Start(new ProcessStartInfo("mono", exe) { WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = false });
            // Waits at most 120 × 500 ms = 60 s. If the port never opens, startup goes on anyway,
            // and later calls fail instead.
            for (var i = 0; i < 120 && !PortOpen(8702); i++)
            {
                Thread.Sleep(500);
            }
            // The string[] is wrapped in an object[] so that MethodInfo.Invoke passes it as
            // OnStart's single parameter rather than spreading it out as the argument list.
            Invoke("OnStart", new object[] { new string[0] });
            var scheduler = StdSchedulerFactory.GetDefaultScheduler().Result;
            scheduler.PauseAll().Wait();
            // A job that fired before PauseAll could still be running, and it would overlap the
            // jobs that the tests run by hand. So this loop polls every 100 ms until none is
            // executing.
            while (scheduler.GetCurrentlyExecutingJobs().Result.Count > 0)
            {
                Thread.Sleep(100);
            }
            Report = new ChannelFactory<IReportService>(new BasicHttpBinding(), "http://127.0.0.1:8703/ReportService").CreateChannel();
        }

        /// <summary>
        /// Any successful TCP connect counts as open. The client is disposed at once, so the probe
        /// holds no connection.
        /// </summary>
        private static bool PortOpen(int port)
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

        private void Invoke(string method, object[] args)
        {
            typeof(ServiceBase).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_service, args);
        }

        public void Dispose()
        {
            // OnStop takes no parameters, so the argument array is null.
            Invoke("OnStop", null);
            if (!_management.HasExited)
            {
                _management.Kill();
            }
        }
    }

    [CollectionDefinition("report")]
    public class ReportCollection : ICollectionFixture<ReportServiceFixture>
    {
    }
}
