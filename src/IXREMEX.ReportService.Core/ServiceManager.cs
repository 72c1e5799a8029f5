/*
 * ServiceManager links a local store (ServiceRepository) with the remote management service,
 * opening a new ManagementServiceClient in a using block for each remote exchange. Registration
 * comes first: RegisterReportService stores the server-assigned ReportServiceId in the shared
 * settings, and RegisterServiceInstance then stamps new instances with it and records them
 * locally. Metric samples are buffered in the repository and sent in one batch once their count
 * reaches a threshold; a failed send keeps them for a later attempt. Server commands are pulled by
 * ManageCommands, stored locally, and applied to Windows services by
 * CheckAndChangeInstancesStatus, which then reports every Windows instance's status back to the
 * server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.ServiceProcess;
using System.Threading.Tasks;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ReportService.Core.Client;
using IXREMEX.ReportService.Core.Utils;
using IXREMEX.ReportService.CustomMetricBase;
using IXREMEX.ReportService.DataEntities.Entities;
using IXREMEX.ReportService.DataEntities.Repositories;
using IXREMEX.ReportService.Contracts.DataContracts;

namespace IXREMEX.ReportService.Core
{
    /// <summary>
    /// Holds one settings snapshot, read in the constructor, which the registration methods read
    /// and update in memory.
    /// </summary>
    public class ServiceManager
    {
        /// <summary>
        /// Local store for settings, registered instances, buffered metric samples and server
        /// commands; every method here reads or writes through it.
        /// </summary>
        private readonly ServiceRepository _serviceRepository;
        /// <summary>
        /// Used only to schedule a response-time job per instance that has a check URL.
        /// </summary>
        private readonly TaskScheduler _taskScheduler;

        /// <summary>
        /// ResendMetricsDataToManagementService sends only when the buffered count is at least this
        /// value: with 100, a store holding 99 samples stays local, and a value of zero or below
        /// makes every call attempt a send.
        /// </summary>
        private readonly int _minLogsCountBeforeSend;

        /// <summary>
        /// The same object is changed by RegisterReportService and read by RegisterServiceInstance,
        /// so both see the registered ReportServiceId without reloading it.
        /// </summary>
        private readonly ReportServiceSettings _settings;

        public ServiceManager(ServiceRepository serviceRepository, TaskScheduler taskScheduler, int minLogsCountBeforeSend)
        {
            _minLogsCountBeforeSend = minLogsCountBeforeSend;
            _serviceRepository = serviceRepository;
            _taskScheduler = taskScheduler;

            _settings = _serviceRepository.GetSettingsOrDefault();
        }

        /// <summary>
        /// A null or empty list returns at once without contacting the server; otherwise each
        /// CustomMetric is sent as its name and identifier.
        /// </summary>
        public void RegisterCustomMetrics(List<CustomMetric> customMetrics)
        {
            if (customMetrics == null || customMetrics.Count <= 0)
            {
                return;
            }
            using (var c = new ManagementServiceClient())
            {
                c.RegisterCustomMetrics(customMetrics.Select(x => new CustomMeasuredMetricDataContract()
                {
                    Name = x.Name,
                    UniqueIdentifier = x.UniqueIndentifier
                }).ToList());
            }
        }

        /// <summary>
        /// Returns false for a null or empty list without a remote call and true once the call
        /// returns; exceptions from the client are not caught, so the caller sees a failure as an
        /// exception.
        /// </summary>
        public bool RegisterCustomMetrics(List<CustomMeasuredMetricDataContract> customMetrics)
        {
            if (customMetrics == null || customMetrics.Count <= 0)
            {
                return false;
            }
            using (var c = new ManagementServiceClient())
            {
                c.RegisterCustomMetrics(customMetrics);
                return true;
            }
        }

        /// <summary>
        /// Registers this report service at most once, guarded by the saved settings, and sends the
        /// machine's hardware description under the new id.
        /// </summary>
        public void RegisterReportService()
        {
            // The guard checks the settings' own Id, not ReportServiceId, so any persisted
            // settings record with a non-zero Id skips registration.
            if (_settings.Id != 0)
            {
                //service already registed
                return;
            }

            using (var c = new ManagementServiceClient())
            {
                var registerReportServiceResult = c.RegisterReportService();

                // The id is saved before the hardware report, so a failure while sending hardware
                // data still leaves the registration stored locally.
                _settings.ReportServiceId = registerReportServiceResult.ReportServiceId;
                _serviceRepository.SaveOrUpdate(_settings);

                //report hardware configuration
                var hardwareConfiguration = HardwareInformationCreator.CreateHwInfo();
                // The hardware description carries the same ReportServiceId so the server can
                // attach it to this registration.
                hardwareConfiguration.ReportServiceId = registerReportServiceResult.ReportServiceId;
                c.SendHardwareConfiguration(hardwareConfiguration);

            }
        }

        /// <summary>
        /// Creates the instance on the server first, then saves a local record keyed by the
        /// server-assigned InstanceId; that local record is what metrics, commands and
        /// response-time checks later look up.
        /// </summary>
        public ServiceInstanceContract RegisterServiceInstance(RegisterServiceInstanceContract registerContract)
        {
            using (var c = new ManagementServiceClient())
            {


                //create service instance on management service server
                var newServiceInstance = new ServiceInstanceContract()
                {
                    ServiceId = registerContract.ServiceId,
                    Type = this.GetTypeFromRegisterInstanceRequest(registerContract),
                    ReportServiceId = _settings.ReportServiceId
                };

                //get created instance back (with instance id assigned)
                var createdServiceInstanceResult = c.RegisterServiceInstance(newServiceInstance);

                // The concrete type saved depends on the instance type, so Windows services keep
                // the ServiceName that ServiceController needs later.
                RegisteredServiceInstance registeredServiceInstance;
                //save registered service instance in local db

                switch (newServiceInstance.Type)
                {
                    // The cast holds because GetTypeFromRegisterInstanceRequest returns
                    // WindowsService only for a RegisterWindowsServiceInstanceContract.
                    case ServiceInstanceTypeContract.WindowsService:
                        registeredServiceInstance = new RegisteredWindowsServiceInstance()
                        {
                            ServiceName = ((RegisterWindowsServiceInstanceContract)registerContract).ServiceName
                        };
                        break;

                    default:
                        registeredServiceInstance = new RegisteredServiceInstance();
                        break;
                }
                registeredServiceInstance.CreatedDate = DateTime.UtcNow;
                registeredServiceInstance.ServiceInstanceId = createdServiceInstanceResult.InstanceId;
                // Without this local record, IsInstanceAssociated returns false and the instance
                // gets no commands, broadcast metrics or status reports.
                _serviceRepository.Add(registeredServiceInstance);


                return createdServiceInstanceResult;
            }
        }

        /// <summary>
        /// Stores a copy of every metric for every locally registered instance: 3 instances and 2
        /// metrics give 6 samples. With no instances nothing is stored, yet a flush is still
        /// attempted.
        /// </summary>
        public void SendMeasuredMetricForRegisteredServices(List<MetricDataContract> metricData)
        {
            var registeredInstances = _serviceRepository.GetAllRegisteredServiceInstances();

            foreach (var registeredServiceInstance in registeredInstances)
            {
                foreach (var metricDataContract in metricData)
                {
                    // Mapping inside the inner loop gives each instance its own sample object, so
                    // setting ServiceInstanceId does not overwrite another instance's copy.
                    var metricDataSample = global::AutoMapper.Mapper.Map<MetricDataSample>(metricDataContract);
                    metricDataSample.ServiceInstanceId = registeredServiceInstance.ServiceInstanceId;
                    _serviceRepository.Add(metricDataSample);
                }
            }

            this.ResendMetricsDataToManagementService();
        }

        /// <summary>
        /// Buffers the metrics for a single instance, then tries a flush; the samples stay in the
        /// store if sending fails or the threshold is not reached.
        /// </summary>
        public void SendMetricData(ServiceInstanceContract serviceInstance, List<MetricDataContract> metricData)
        {
            var metricDataSamples = global::AutoMapper.Mapper.Map<IList<MetricDataSample>>(metricData);

            foreach (var metricDataSample in metricDataSamples)
            {
                metricDataSample.ServiceInstanceId = serviceInstance.InstanceId;
                _serviceRepository.Add(metricDataSample);
            }

            this.ResendMetricsDataToManagementService();
        }

        /// <summary>
        /// Sends the whole buffer in one call and deletes it only after that call returns; any
        /// exception, from counting, mapping, sending or deleting, is swallowed, leaving the
        /// samples for the next attempt.
        /// </summary>
        private void ResendMetricsDataToManagementService()
        {
            try
            {
                if (_serviceRepository.GetMetricSamplesCount() >= _minLogsCountBeforeSend)
                {
                    using (var c = new ManagementServiceClient())
                    {
                        // The samples are read after the count check, so ones added meanwhile are
                        // included in the same batch.
                        var samples = _serviceRepository.GetMetricsSamples();

                        // A sample without an instance id is sent with id 0.
                        var dataToSend = global::AutoMapper.Mapper.Map<IList<MetricDataContract>>(samples)
                            .Select(x => new ServiceInstanceMetricDataContract() { ServiceInstanceId = x.ServiceInstanceId.GetValueOrDefault(0), MetricData = x }).ToList();

                        c.SendMetricData(dataToSend);

                        // Only the samples read above are deleted, so anything stored after that
                        // read survives for the next flush.
                        _serviceRepository.DeleteAll(samples);
                    }
                }
            }
            catch
            {
                //service will send them later
            }
        }

        /// <summary>
        /// Pulls pending commands for all locally registered instances, stores the ones not seen
        /// before, then asks the server to remove the whole batch.
        /// </summary>
        public void ManageCommands()
        {
            using (var c = new ManagementServiceClient())
            {
                //query service for all the commands
                var serviceInstances = _serviceRepository.GetAllRegisteredServiceInstances();
                var serviceInstanceContracts =
                    serviceInstances.Select(
                        x => new ServiceInstanceContract() { InstanceId = x.ServiceInstanceId }).ToList();

                var commands = c.GetCommands(serviceInstanceContracts);
                // With no commands the method returns before RemoveCommands, so nothing is sent
                // back to the server.
                if (commands == null || !commands.Any())
                {
                    return;
                }

                //process only new commands coming from server
                foreach (var command in commands)
                {
                    // Commands are matched on the server's command id, so one delivered twice is
                    // stored only once.
                    var isExistingCommand = _serviceRepository.GetCommand(command.CommmandId) != null;
                    if (isExistingCommand)
                    {
                        continue;
                    }

                    if (command is ChangeStateCommandDataContract)
                    {
                        var instanceCommand = new ChangeStateCommand()
                        {
                            RegisteredServiceInstance = serviceInstances.Single(x => x.ServiceInstanceId == command.ServiceInstanceId),
                            ServerCommandId = command.CommmandId,
                            Date = command.Date,
                            OperationType = global::AutoMapper.Mapper.Map<ChangeStateCommandOperationType>(((ChangeStateCommandDataContract)(command)).OperationType)
                        };
                        _serviceRepository.Add(instanceCommand);

                    }
                    else if (command is ConfigurationChangedCommandDataContract)
                    {
                        var configurationChangedCommand = new ConfigurationChangedCommand()
                        {
                            RegisteredServiceInstance = serviceInstances.Single(x => x.ServiceInstanceId == command.ServiceInstanceId),
                            ServerCommandId = command.CommmandId,
                            Date = command.Date
                        };
                        _serviceRepository.Add(configurationChangedCommand);
                    }
                }

                //remove commands from server side
                c.RemoveCommands(commands);
            }
        }

        /// <summary>
        /// First applies stored change-state commands to Windows services, deleting each one, then
        /// reports the status of every registered Windows service to the server.
        /// </summary>
        public void CheckAndChangeInstancesStatus()
        {
            //if we need to change the a service state 
            var changeStateCommands = _serviceRepository.GetCommands().Where(x => x is ChangeStateCommand).Cast<ChangeStateCommand>().ToList();

            // An instance is added only when a state change is actually issued, so later commands
            // for it in the same pass are skipped. A Start for a running service adds nothing, so
            // a following Stop still stops it.
            Dictionary<int, ServiceStatusTypeDataContract> serviceInstanceNewState = new Dictionary<int, ServiceStatusTypeDataContract>();
            foreach (var command in changeStateCommands)
            {
                //if is a windows service
                if (command.RegisteredServiceInstance is RegisteredWindowsServiceInstance)
                {
                    var windowsServiceInstance = (RegisteredWindowsServiceInstance)(command.RegisteredServiceInstance);

                    //if we already changed it then continue
                    if (serviceInstanceNewState.ContainsKey(windowsServiceInstance.ServiceInstanceId))
                    {
                        continue;
                    }

                    using (var s = new ServiceController(windowsServiceInstance.ServiceName))
                    {

                        //change service state
                        switch (command.OperationType)
                        {
                            case ChangeStateCommandOperationType.Restart:

                                // Restart is issued only for a running service; otherwise the
                                // command is dropped without effect.
                                if (s.Status == ServiceControllerStatus.Running)
                                {
                                    // The restart is started and not awaited; the instance is
                                    // reported as Restarting rather than with its final state.
                                    ServiceControllerUtils.RestartAsync(windowsServiceInstance.ServiceName);
                                    serviceInstanceNewState.Add(windowsServiceInstance.ServiceInstanceId, ServiceStatusTypeDataContract.Restarting);
                                }
                                break;
                            case ChangeStateCommandOperationType.Start:

                                if (s.Status == ServiceControllerStatus.Stopped)
                                {
                                    // Start and Stop only request the change, so the status
                                    // reported for this pass is Starting or Stopping.
                                    s.Start();
                                    serviceInstanceNewState.Add(windowsServiceInstance.ServiceInstanceId, ServiceStatusTypeDataContract.Starting);
                                }
                                break;
                            case ChangeStateCommandOperationType.Stop:

                                if (s.Status == ServiceControllerStatus.Running)
                                {
                                    s.Stop();
                                    serviceInstanceNewState.Add(windowsServiceInstance.ServiceInstanceId, ServiceStatusTypeDataContract.Stopping);
                                }
                                break;
                        }
                    }
                }
                //remove command locally
                _serviceRepository.Delete(command);
            }

            //if some of them went down, restart or died, report their status to server
            var windowsServices = _serviceRepository.GetAllRegisteredServiceInstances().Where(x => x is RegisteredWindowsServiceInstance).Cast<RegisteredWindowsServiceInstance>().ToList();

            var serviceInstanceStatusContracts = new List<ServiceInstanceStatusContract>();
            foreach (var windowsServiceInstance in windowsServices)
            {
                // Instances acted on in this pass report the transitional state recorded above
                // instead of querying the service again.
                if (serviceInstanceNewState.ContainsKey(windowsServiceInstance.ServiceInstanceId))
                {
                    serviceInstanceStatusContracts.Add(new ServiceInstanceStatusContract()
                    {
                        InstanceId = windowsServiceInstance.ServiceInstanceId,
                        Status = serviceInstanceNewState[windowsServiceInstance.ServiceInstanceId]
                    });
                }
                else
                {
                    using (var s = new ServiceController(windowsServiceInstance.ServiceName))
                    {
                        ServiceStatusTypeDataContract status;

                        // Reading Status of a service that does not exist on the machine throws,
                        // and that instance is reported as NotAvailable instead of ending the
                        // report.
                        try
                        {
                            switch (s.Status)
                            {
                                case ServiceControllerStatus.Running:
                                    status = ServiceStatusTypeDataContract.Running;
                                    break;
                                case ServiceControllerStatus.Stopped:
                                    status = ServiceStatusTypeDataContract.Stopped;
                                    break;
                                case ServiceControllerStatus.StartPending:
                                    status = ServiceStatusTypeDataContract.Starting;
                                    break;
                                case ServiceControllerStatus.StopPending:
                                    status = ServiceStatusTypeDataContract.Stopping;
                                    break;
                                // Paused and the pause or continue pending states also fall here
                                // and are reported as NotAvailable.
                                default:
                                    status = ServiceStatusTypeDataContract.NotAvailable;
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                            status = ServiceStatusTypeDataContract.NotAvailable;
                        }
                        serviceInstanceStatusContracts.Add(new ServiceInstanceStatusContract()
                        {
                            InstanceId = windowsServiceInstance.ServiceInstanceId,
                            Status = status
                        });
                    }
                }
            }

            // A failed report is discarded; status is recomputed on the next call, so nothing
            // needs to be queued.
            if (serviceInstanceStatusContracts.Count > 0)
            {
                try
                {
                    using (var c = new ManagementServiceClient())
                    {
                        c.ReportServiceInstanceStatus(serviceInstanceStatusContracts);
                    }
                }
                catch
                {
                    //service will send them later
                }
            }
        }

        /// <summary>
        /// Reports one instance's status directly; unlike the batch report, exceptions reach the
        /// caller.
        /// </summary>
        public void ReportServiceInstanceStatus(int serviceInstanceId, ServiceStatusTypeDataContract status)
        {
            using (var c = new ManagementServiceClient())
            {
                c.ReportServiceInstanceStatus(new List<ServiceInstanceStatusContract>() {
                    new ServiceInstanceStatusContract()
                    {
                        InstanceId = serviceInstanceId,
                        Status = status
                    }});
            }
        }

        /// <summary>
        /// Only the Windows service request subclass is recognized; any other request type is
        /// registered as Unknown.
        /// </summary>
        private ServiceInstanceTypeContract GetTypeFromRegisterInstanceRequest(RegisterServiceInstanceContract registerContract)
        {
            if (registerContract is RegisterWindowsServiceInstanceContract)
            {
                return ServiceInstanceTypeContract.WindowsService;
            }

            return ServiceInstanceTypeContract.Unknown;
        }

        /// <summary>
        /// Checks only the local store, with no call to the server.
        /// </summary>
        public bool IsInstanceAssociated(int serviceInstanceId)
        {
            return this._serviceRepository.GetRegisteredServiceInstance(serviceInstanceId) != null;
        }

        public ServiceInstanceConfigurationContract GetServiceInstanceConfiguration(int serviceInstanceId)
        {
            using (var c = new ManagementServiceClient())
            {
                return c.GetServiceInstanceConfiguration(serviceInstanceId);
            }
        }

        /// <summary>
        /// Rebuilds contracts from the locally stored commands of one instance; commands of other
        /// types are left out.
        /// </summary>
        public List<CommandDataContract> GetCommands(int serviceInstanceId)
        {
            List<CommandDataContract> result = new List<CommandDataContract>();

            var commands = this._serviceRepository.GetCommands(serviceInstanceId);

            foreach (var command in commands)
            {
                if(command is ChangeStateCommand)
                {
                    result.Add(new ChangeStateCommandDataContract()
                    {
                        Date = command.Date,
                        ServiceInstanceId = command.RegisteredServiceInstance.ServiceInstanceId,
                        CommmandId = command.ServerCommandId,
                        OperationType = global::AutoMapper.Mapper.Map<ServiceStatusOperationTypeDataContract>(((ChangeStateCommand)command).OperationType)
                    });
                }
                else if(command is ConfigurationChangedCommand)
                {
                    result.Add(new ConfigurationChangedCommandDataContract()
                    {
                        Date = command.Date,
                        ServiceInstanceId = command.RegisteredServiceInstance.ServiceInstanceId,
                        CommmandId = command.ServerCommandId,
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Each command is looked up by its server id; an id with no local command becomes a null
        /// entry in the list handed to DeleteAll.
        /// </summary>
        public void RemoveCommands(List<CommandDataContract> commands)
        {
            var commandsToDelete = commands.Select(x => this._serviceRepository.GetCommand(x.CommmandId)).ToList();
            this._serviceRepository.DeleteAll(commandsToDelete);
        }

        public bool IsCustomMetricRegistered(string customMetricUniqueIndentifier)
        {
            using (var c = new ManagementServiceClient())
            {
                return c.IsCustomMetricRegistered(customMetricUniqueIndentifier);
            }
        }

        /// <summary>
        /// True when the instance exists and has a non-null URL; an unknown instance gives false. A
        /// whitespace URL counts here, although the scheduler and the check skip it.
        /// </summary>
        public bool IsResponseTimeMonitoringEnabled(int serviceInstanceId)
        {
            var serviceInstance = _serviceRepository.GetRegisteredServiceInstance(serviceInstanceId);

            if (serviceInstance?.ReponseTimeCheckUrl != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rejects an unknown instance or a blank URL. It only stores the URL and does not schedule
        /// a job; ScheduleResponseTimeJobForAllInstances picks it up.
        /// </summary>
        public bool EnableResponseTimeMonitoring(int serviceInstanceId, string requestUri)
        {
            var serviceInstance = _serviceRepository.GetRegisteredServiceInstance(serviceInstanceId);

            if (serviceInstance == null || string.IsNullOrWhiteSpace(requestUri))
            {
                return false;
            }

            serviceInstance.ReponseTimeCheckUrl = requestUri;
            _serviceRepository.Update(serviceInstance);

            return true;
        }

        /// <summary>
        /// Clearing the URL makes ProcessMonitorResponseTime return early for this instance from
        /// then on.
        /// </summary>
        public bool DisableResponseTimeMonitoring(int serviceInstanceId)
        {
            var serviceInstance = _serviceRepository.GetRegisteredServiceInstance(serviceInstanceId);

            if (serviceInstance == null)
            {
                return false;
            }

            serviceInstance.ReponseTimeCheckUrl = null;
            _serviceRepository.Update(serviceInstance);

            return true;
        }

        #region Response Time Check Job

        /// <summary>
        /// Schedules one job for each instance with a non-blank check URL; instances without one
        /// are skipped.
        /// </summary>
        internal void ScheduleResponseTimeJobForAllInstances()
        {
            foreach (var serviceInstance in _serviceRepository.GetAllRegisteredServiceInstances())
            {
                if (!string.IsNullOrWhiteSpace(serviceInstance.ReponseTimeCheckUrl))
                {
                    _taskScheduler.ScheduleMonitorResponseTimeJob(serviceInstance.ServiceInstanceId);
                }
            }
        }

        /// <summary>
        /// Times one HTTP GET to the instance's check URL and buffers the result as a ResponseTime
        /// sample.
        /// </summary>
        internal async Task ProcessMonitorResponseTime(int serviceInstanceId)
        {
            var serviceInstance = _serviceRepository.GetRegisteredServiceInstance(serviceInstanceId);

            // Covers both an unknown instance and a missing or blank URL.
            if (string.IsNullOrWhiteSpace(serviceInstance?.ReponseTimeCheckUrl))
            {
                return;
            }

            try
            {
                // A request that exceeds 60 seconds throws, is caught below, and no sample is
                // stored.
                using (var httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(60) })
                {
                    var startDate = DateTime.UtcNow;
                    // The response status is not inspected, so an error response is still timed
                    // and recorded; with the default completion option the timing includes reading
                    // the body.
                    await httpClient.GetAsync(serviceInstance.ReponseTimeCheckUrl);
                    // Truncates to whole milliseconds: 1.2345 seconds is stored as 1234.
                    var elapsed = (int)(DateTime.UtcNow - startDate).TotalMilliseconds;

                    var metricDataSample = new NumericMetricDataSample()
                    {
                        ServiceInstanceId = serviceInstanceId,
                        Date = DateTime.UtcNow,
                        NumericValue = elapsed,
                        UniqueIdentifier = null,
                        MetricValueType = MetricValueType.ResponseTime
                    };

                    // The sample is only buffered; it is sent with the next flush triggered by
                    // SendMetricData or SendMeasuredMetricForRegisteredServices.
                    _serviceRepository.Add(metricDataSample);
                }
            }
            catch
            {
            }


        }

    #endregion
  }
}
