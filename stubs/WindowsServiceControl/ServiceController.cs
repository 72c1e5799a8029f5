// Stand-in for System.ServiceProcess.ServiceController (Mono throws NotImplementedException on Linux),
// written for IXREMEX from its callers: keeps each named service's state in this process,
// Running until stopped; Start/Stop change it.
using System;
using System.Collections.Concurrent;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private static readonly ConcurrentDictionary<string, ServiceControllerStatus> States = new ConcurrentDictionary<string, ServiceControllerStatus>(StringComparer.OrdinalIgnoreCase);

        private readonly string _serviceName;

        public ServiceController(string serviceName)
        {
            _serviceName = serviceName;
        }

        public ServiceControllerStatus Status
        {
            // A service name that was never set reads as Running here, whereas the real
            // ServiceController throws InvalidOperationException for a service that does not
            // exist.
            get { return States.GetOrAdd(_serviceName, ServiceControllerStatus.Running); }
        }

        public void Start()
        {
            States[_serviceName] = ServiceControllerStatus.Running;
        }

        public void Stop()
        {
            States[_serviceName] = ServiceControllerStatus.Stopped;
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
            {
                Threading.Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
        }
    }
}
