/*
 * Restarts a named Windows service on a thread-pool thread. A service that is not running is left
 * alone; otherwise the service is stopped, awaited until it reports Stopped, and started again
 * without waiting for it to run.
 */
using System.ServiceProcess;
using System.Threading.Tasks;

namespace IXREMEX.ReportService.Core.Utils
{
    public static class ServiceControllerUtils
    {
        public static async Task RestartAsync(string serviceName)
        {
            await Task.Run(() =>
            {
                using (var sc = new ServiceController(serviceName))
                {
                    if (sc.Status != ServiceControllerStatus.Running) { return; }

                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);

                    sc.Start();
                }   
            });
        }
    }
}
