/*
 * Starts both WCF services in one console process after initialization, and keeps them open until
 * Ctrl+C.
 */
using System;
using System.ServiceModel;
using System.Threading;

namespace IXREMEX.ManagementService
{
    /// <summary>
    /// Console start of the management service (the service was hosted by IIS before).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Runs before any host is created, so the hosts start only after initialization is
            // complete.
            Initializer.AppInitialize();
            using (var managementHost = new ServiceHost(typeof(ManagementService)))
            using (var clientHost = new ServiceHost(typeof(ClientService)))
            {
                managementHost.Open();
                clientHost.Open();
                Console.WriteLine("Management service running.");
                var stop = new ManualResetEvent(false);
                // Setting Cancel keeps the process from ending at once; WaitOne then returns, and
                // the using blocks dispose both hosts in order.
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}
