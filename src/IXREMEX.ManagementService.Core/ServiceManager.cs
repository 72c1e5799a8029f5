/*
 * Keeps the registry of services, their running instances and report services, and exchanges data
 * with those instances through a ServiceRepository, using the static AutoMapper Mapper to convert
 * between contracts and entities. Incoming metric samples are stored per instance and each batch
 * is handed to the AlarmServiceManager. Metric queries first restore older samples through the
 * BackupMetricsDataManager when a start date is given. Status changes and configuration edits are
 * persisted and also queued as commands; instances fetch these with GetCommands and acknowledge
 * them with RemoveCommands. The three injected collaborators are the only state the class holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ManagementService.Core.DataManagers;
using IXREMEX.ManagementService.Core.DataManagers.Alarms;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Objects;
using IXREMEX.ManagementService.DataEntities.Repositories;
using Command = IXREMEX.ManagementService.DataEntities.Entities.Command;
using ConfigurationChangedCommand = IXREMEX.ManagementService.DataEntities.Entities.ConfigurationChangedCommand;
using ServiceInstanceContract = IXREMEX.ManagementService.Contracts.DataContracts.ServiceInstanceContract;
using ServiceInstanceStatusContract = IXREMEX.ManagementService.Contracts.DataContracts.ServiceInstanceStatusContract;

namespace IXREMEX.ManagementService.Core
{
    /// <summary>
    /// Stateless apart from its collaborators: each public method does its own repository lookups,
    /// so calls can come in any order except that commands must be fetched before they can be
    /// removed.
    /// </summary>
    public class ServiceManager
    {
        /// <summary>
        /// Persistence for every entity this class reads or writes: services, instances, metrics,
        /// samples, configurations and commands.
        /// </summary>
        private readonly ServiceRepository _serviceRepository;
        /// <summary>
        /// Used only by GetMetricSamples, to bring older samples back before querying a date range.
        /// </summary>
        private readonly BackupMetricsDataManager _backupMetricsDataManager;
        /// <summary>
        /// Receives marked intervals and each batch of newly stored samples.
        /// </summary>
        private readonly AlarmServiceManager _alarmManager;

        /// <summary>
        /// Stores the collaborators as given; nothing is checked or created here.
        /// </summary>
        public ServiceManager(ServiceRepository serviceRepository, BackupMetricsDataManager backupMetricsDataManager, AlarmServiceManager alarmManager)
        {
            _serviceRepository = serviceRepository;
            _backupMetricsDataManager = backupMetricsDataManager;
            _alarmManager = alarmManager;
        }

        /// <summary>
        /// Delegates to SaveIntervals and then returns true, so any failure reaches the caller as
        /// an exception rather than as false.
        /// </summary>
        public bool MarkIntervals(MarkIntervalsContract contract)
        {
            _alarmManager.SaveIntervals(contract);

            return true;
        }

        /// <summary>
        /// Only Name is copied into the new entity. The id that SaveOrUpdate gives the entity is
        /// written back into the caller's contract, and that same object is returned.
        /// </summary>
        public ServiceContract CreateService(ServiceContract serviceContract)
        {
            var service = new Service()
                              {
                                  Name = serviceContract.Name
                              };

            _serviceRepository.SaveOrUpdate(service);

            // Reads the id only after SaveOrUpdate, which is what assigns it to the new entity.
            serviceContract.Id = service.Id;

            return serviceContract;
        }

        /// <summary>
        /// Links the new instance to the service and report service named by the contract's ids and
        /// marks it Running straight away. The generated InstanceId is written into the passed
        /// contract, which is then returned.
        /// </summary>
        public ServiceInstanceContract RegisterServiceInstance(ServiceInstanceContract serviceInstanceContract)
        {
            var service = _serviceRepository.Load<Service>(serviceInstanceContract.ServiceId);
            var reportService = _serviceRepository.Load<ReportService>(serviceInstanceContract.ReportServiceId);

            var instance = new ServiceInstance()
                               {
                                   Service = service,
                                   ReportService = reportService,
                                   Status = ServiceStatusType.Running
                               };

            _serviceRepository.SaveOrUpdate(instance);

            serviceInstanceContract.InstanceId = instance.Id;

            return serviceInstanceContract;
        }

        /// <summary>
        /// Persists an empty ReportService purely to obtain an id, which the returned contract
        /// carries.
        /// </summary>
        public ReportServiceContract RegisterReportService()
        {
            var reportService = new ReportService();

            _serviceRepository.SaveOrUpdate(reportService);

            return new ReportServiceContract()
                       {
                           ReportServiceId = reportService.Id
                       };
        }



        /// <summary>
        /// UpdatedDate is overwritten with the current UTC time after mapping, so any date coming
        /// from the caller is ignored.
        /// </summary>
        public void SendHardwareConfiguration(HardwareConfigurationContract hardwareConfigurationContract)
        {
            var hardwareConfiguration = Mapper.Map<HardwareConfiguration>(hardwareConfigurationContract);

            hardwareConfiguration.UpdatedDate = DateTime.UtcNow;

            _serviceRepository.SaveOrUpdate(hardwareConfiguration);
        }

        /// <summary>
        /// Returns whatever the mapper makes of the repository result for that instance id.
        /// </summary>
        public HardwareConfigurationContract GetHardwareConfiguration(int serviceInstanceId)
        {
            return Mapper.Map<HardwareConfigurationContract>(_serviceRepository.GetHardwareConfiguration(serviceInstanceId));
        }

        /// <summary>
        /// Grouping by ServiceInstanceId means each instance is looked up once and the alarm
        /// manager gets one batch per instance. For example, samples for instances 5, 5 and 7 form
        /// two groups; if 7 is unknown its sample is dropped, and DecideSamples runs once for 5
        /// with up to two samples.
        /// </summary>
        public void SaveMetricData(List<ServiceInstanceMetricDataContract> metricData)
        {
            var serviceInstanceMetricData = metricData.GroupBy(x => x.ServiceInstanceId);

            foreach (var group in serviceInstanceMetricData)
            {
                var serviceInstance = _serviceRepository.GetServiceInstance(group.Key);

                // An unknown instance id drops its whole group without error, and the alarm
                // manager is not called for it.
                if (serviceInstance == null)
                {
                    continue;
                }

                var newMetricDataSamples = new List<MetricDataSample>();
                foreach (var metric in group)
                {
                    var metricType = Mapper.Map<MetricValueType>(metric.MetricData.TypeContract);

                    // The measured metric is found or created from the instance, the value type
                    // and the custom identifier. This happens before the sample is checked, so a
                    // contract that yields no sample can still create the metric.
                    var measuredMetric = _serviceRepository.GetOrCreateMeasuredMetric(serviceInstance, metricType, metric.MetricData.CustomMetricUniqueIdentifier);

                    var metricDataSample = CreateMetricDataSampleFromContract(metric.MetricData, measuredMetric);

                    // A null sample means a numeric contract without a value or an unsupported
                    // contract type; it is neither stored nor passed to the alarm manager.
                    if (metricDataSample == null)
                    {
                        continue;
                    }

                    _serviceRepository.Add(metricDataSample);

                    newMetricDataSamples.Add(metricDataSample);
                }

                // Runs once per group after all its samples are added, and still runs when the
                // list is empty.
                _alarmManager.DecideSamples(group.Key, newMetricDataSamples);
            }
        }

        #region Get calls
        public List<ServiceContract> GetServices()
        {
            return Mapper.Map<List<ServiceContract>>(_serviceRepository.GetServices());
        }

        public ServiceContract GetService(int serviceId)
        {
            return Mapper.Map<ServiceContract>(_serviceRepository.GetService(serviceId));
        }

        public ServiceInstanceContract GetServiceInstance(int serviceInstanceId)
        {
            return Mapper.Map<ServiceInstanceContract>(_serviceRepository.GetServiceInstance(serviceInstanceId));
        }

        public List<ServiceInstanceContract> GetServiceInstances(int serviceId)
        {
            // Each entity is mapped on its own through the Map method group.
            return _serviceRepository.GetServiceInstances(serviceId).Select(Mapper.Map<ServiceInstanceContract>).ToList();
        }

        /// <summary>
        /// Builds one contract per measured metric of the instance. Custom metric types get the
        /// subclass carrying Name and UniqueIdentifier, and all other types get the base contract.
        /// The instance id comes from the parameter, not from the entity.
        /// </summary>
        public List<MeasuredMetricDataContract> GetServiceInstanceMetrics(int serviceInstanceId)
        {
            var metrics = _serviceRepository.GetServiceInstanceMetrics(serviceInstanceId);

            var metricContracts = new List<MeasuredMetricDataContract>();

            foreach (var measuredMetric in metrics)
            {
                MeasuredMetricDataContract metricContract;

                var customMetricType = measuredMetric.MetricType as CustomMetricType;

                if (customMetricType != null)
                {
                    metricContract = new CustomMeasuredMetricDataContract()
                                         {
                                             Name = customMetricType.Name,
                                             UniqueIdentifier = customMetricType.UniqueIdentifier
                                         };
                }
                else
                {
                    metricContract = new MeasuredMetricDataContract();
                }

                metricContract.ServiceInstanceId = serviceInstanceId;
                metricContract.MeasuredMetricId = measuredMetric.Id;
                // The contract's type comes from the metric type's ValueType, so custom and
                // built-in metrics are described the same way.
                metricContract.TypeContract = Mapper.Map<MetricDataTypeContract>(measuredMetric.MetricType.ValueType);

                metricContracts.Add(metricContract);
            }

            return metricContracts;
        }

        /// <summary>
        /// Returns one group per filter item whose DataMode is All or Average. Items with any other
        /// mode add nothing, so the result can be shorter than Filters. DateFrom, DateTo, Count and
        /// Last from the outer filter apply to every item.
        /// </summary>
        public List<GroupedMetricDataSamplesContract> GetMetricSamples(MetricDataFilterContract metricDataFilter)
        {
            // Restoring runs only when a start date is given. DateTo is passed through as is,
            // possibly null, so the restored samples are in place before the queries below run.
            if (metricDataFilter.DateFrom != null)
            {
                _backupMetricsDataManager.RestoreOldMetricsDataFromBlob(metricDataFilter.DateFrom.Value, metricDataFilter.DateTo);
            }

            var result = new List<GroupedMetricDataSamplesContract>();

            foreach (var item in metricDataFilter.Filters)
            {
                switch (item.DataMode)
                {
                    // Raw samples are converted one by one. A sample that is neither numeric nor
                    // log becomes a null entry in the list.
                    case MetricDataFilterItemDataModeContract.All:

                        // The bool argument is true only when the item's SourceMode is
                        // ServiceInstance; the repository uses it together with item.Id.
                        result.Add(new GroupedMetricDataSamplesContract()
                                       {
                                           MetricDataFilterItem = item,
                                           MetricDataContracts = _serviceRepository.GetAllMetricSamples(Mapper.Map<MetricValueType>(item.MetricDataType),
                                                                                                        item.Id,
                                                                                                        item.SourceMode == MetricDataFilterItemSourceModeContract.ServiceInstance,
                                                                                                        item.CustomMetricUniqueIndentifier,
                                                                                                        metricDataFilter.DateFrom,
                                                                                                        metricDataFilter.DateTo,
                                                                                                        metricDataFilter.Count,
                                                                                                        metricDataFilter.Last)
                                                                                            .Select(x => CreateMetricContractFromEntity(x, item.MetricDataType))
                                                                                            .ToList()
                                       });

                        break;
                    // Aggregated averages have no single instance, so every contract here carries
                    // a null ServiceInstanceId.
                    case MetricDataFilterItemDataModeContract.Average:
                    {
                        result.Add(new GroupedMetricDataSamplesContract()
                                       {
                                           MetricDataFilterItem = item,
                                           MetricDataContracts = _serviceRepository.GetAggregatedAverageNumericMetricValues(Mapper.Map<MetricValueType>(item.MetricDataType),
                                                                                                                            item.Id,
                                                                                                                            item.SourceMode == MetricDataFilterItemSourceModeContract.ServiceInstance,
                                                                                                                            item.CustomMetricUniqueIndentifier,
                                                                                                                            metricDataFilter.DateFrom,
                                                                                                                            metricDataFilter.DateTo,
                                                                                                                            metricDataFilter.Count,
                                                                                                                            metricDataFilter.Last)
                                                                                                .Select(x => CreateMetricContractFromAggregatedDataSample(x, item.MetricDataType))
                                                                                                .ToList()
                                       });

                        break;
                    }
                }
            }

            return result;
        }

        #endregion          

        /// <summary>
        /// Turns an incoming contract into the matching entity subclass. The numeric check comes
        /// first, and a numeric contract whose Value is null yields null. A log contract copies
        /// Message and maps LogLevelType. Any other contract type yields null, which SaveMetricData
        /// skips.
        /// </summary>
        private MetricDataSample CreateMetricDataSampleFromContract(MetricDataContract contract, MeasuredMetric metric)
        {
            if (contract is NumericMetricDataContract)
            {
                var numericContract = (NumericMetricDataContract)contract;

                if (!numericContract.Value.HasValue)
                {
                    return null;
                }

                return new NumericMetricDataSample()
                           {
                               Date = contract.Date,
                               MeasuredMetric = metric,
                               NumericValue = numericContract.Value.Value
                           };
            }

            if (contract is LogMetricDataContract)
            {
                return new LogMetricDataSample()
                           {
                               Date = contract.Date,
                               MeasuredMetric = metric,
                               Message = ((LogMetricDataContract)contract).Message,
                               LogLevelType = Mapper.Map<LogLevelType>(((LogMetricDataContract)contract).LogLevelType)
                           };
            }

            return null;
        }

        /// <summary>
        /// The reverse of the conversion above. ServiceInstanceId is read through
        /// null-conditionals, so a sample without a measured metric or instance gives null instead
        /// of throwing. TypeContract comes from the filter's requested type and is set only on
        /// numeric results; log results leave it unset. Other sample types give null.
        /// </summary>
        private MetricDataContract CreateMetricContractFromEntity(MetricDataSample metricDataSample, MetricDataTypeContract metricType)
        {
            if (metricDataSample is NumericMetricDataSample)
            {
                return new NumericMetricDataContract()
                {
                    ServiceInstanceId = metricDataSample.MeasuredMetric?.ServiceInstance?.Id,
                    Date = metricDataSample.Date,
                    TypeContract = metricType,
                    Value = ((NumericMetricDataSample)metricDataSample).NumericValue
                };
            }

            if (metricDataSample is LogMetricDataSample)
            {
                return new LogMetricDataContract()
                           {
                               ServiceInstanceId = metricDataSample.MeasuredMetric?.ServiceInstance?.Id,
                               Date = metricDataSample.Date,
                               Message = ((LogMetricDataSample)metricDataSample).Message,
                               LogLevelType = Mapper.Map<LogLevelTypeContract>(((LogMetricDataSample)metricDataSample).LogLevelType)
                           };
            }

            return null;
        }

        /// <summary>
        /// Wraps an averaged value as a numeric contract, using the bucket's Date and the filter's
        /// requested type.
        /// </summary>
        private MetricDataContract CreateMetricContractFromAggregatedDataSample(AggregatedNumericMetricDataSample metricDataSample, MetricDataTypeContract metricType)
        {
            return new NumericMetricDataContract()
                       {
                           ServiceInstanceId = null,
                           Date = metricDataSample.Date,
                           Value = metricDataSample.NumericValue,
                           TypeContract = metricType,
                       };
        }

        /// <summary>
        /// Applies the operation to every instance of the service. Each instance passes through the
        /// state guard on its own, so instances in the wrong state are skipped silently and nothing
        /// reports which ones changed.
        /// </summary>
        public void ChangeServiceStatus(ServiceStatusChangeOperationDataContract statusChange)
        {
            var serviceInstances = _serviceRepository.GetServiceInstances(statusChange.ServiceId);

            foreach (var serviceInstance in serviceInstances)
            {
                ChangeServiceInstanceStatus(serviceInstance, statusChange.Operation);
            }
        }

        /// <summary>
        /// The contract's ServiceId is passed to GetServiceInstance. Returns false only when no
        /// instance is found, and true even when the state guard leaves the instance unchanged.
        /// </summary>
        public bool ChangeServiceInstanceStatus(ServiceInstanceStatusChangeOperationDataContract statusChange)
        {
            var serviceInstance = _serviceRepository.GetServiceInstance(statusChange.ServiceId);

            if (serviceInstance == null)
            {
                return false;
            }

            ChangeServiceInstanceStatus(serviceInstance, statusChange.Operation);
            return true;
        }

        /// <summary>
        /// Each contract becomes a CustomMetricType keyed by UniqueIdentifier. Whether it is
        /// inserted or updated is left to CreateOrUpdateCustomMetricType.
        /// </summary>
        public void RegisterCustomMetrics(List<CustomMeasuredMetricDataContract> metrics)
        {
            foreach (var metric in metrics)
            {
                _serviceRepository.CreateOrUpdateCustomMetricType(new CustomMetricType()
                                                                      {
                                                                          UniqueIdentifier = metric.UniqueIdentifier,
                                                                          Name = metric.Name
                                                                      });
            }
        }

        /// <summary>
        /// Lists the metric types used by a service, not per-instance measured metrics. Because no
        /// single measured metric applies, ServiceInstanceId is null and MeasuredMetricId is 0 in
        /// every returned contract.
        /// </summary>
        public List<MeasuredMetricDataContract> GetServiceMetrics(int serviceId)
        {
            var metrics = _serviceRepository.GetServiceMetrics(serviceId);

            var metricContracts = new List<MeasuredMetricDataContract>();

            foreach (var metricType in metrics)
            {
                MeasuredMetricDataContract metricContract;

                var customMetricType = metricType as CustomMetricType;

                if (customMetricType != null)
                {
                    metricContract = new CustomMeasuredMetricDataContract()
                    {
                        Name = customMetricType.Name,
                        UniqueIdentifier = customMetricType.UniqueIdentifier
                    };
                }
                else
                {
                    metricContract = new MeasuredMetricDataContract();
                }

                metricContract.ServiceInstanceId = null;
                metricContract.MeasuredMetricId = 0;
                metricContract.TypeContract = Mapper.Map<MetricDataTypeContract>(metricType.ValueType);

                metricContracts.Add(metricContract);
            }

            return metricContracts;
        }

        /// <summary>
        /// Concatenates the pending commands of each listed instance in list order. Only InstanceId
        /// is read from each contract, and commands stay stored until RemoveCommands deletes them.
        /// </summary>
        public List<CommandDataContract> GetCommands(List<ServiceInstanceContract> serviceInstances)
        {
            var commands = new List<CommandDataContract>();

            foreach (var serviceInstance in serviceInstances)
            {
                commands.AddRange(_serviceRepository.GetServiceInstanceCommands(serviceInstance.InstanceId).Select(Mapper.Map<CommandDataContract>));
            }

            return commands;
        }       

        /// <summary>
        /// Acknowledges commands by deleting each one loaded by its CommmandId; no other field of
        /// the contract is used.
        /// </summary>
        public void RemoveCommands(List<CommandDataContract> commands)
        {
            foreach (var command in commands)
            {
                _serviceRepository.Delete(_serviceRepository.Load<Command>(command.CommmandId));
            }
        }

        /// <summary>
        /// Unknown instance ids are skipped. Each known instance gets the reported status and the
        /// current UTC time as StatusChangedDate.
        /// </summary>
        public void ReportServiceInstanceStatus(List<ServiceInstanceStatusContract> statuses)
        {
            foreach (var status in statuses)
            {
                var instance = _serviceRepository.GetServiceInstance(status.InstanceId);

                if (instance == null)
                {
                    continue;
                }

                instance.Status = Mapper.Map<ServiceStatusType>(status.Status);
                instance.StatusChangedDate = DateTime.UtcNow;

                _serviceRepository.Update(instance);
            }

            
        }

        /// <summary>
        /// Returns null when the service does not exist. Reading has a side effect: a service
        /// without a configuration gets an empty one created and saved, with ModifiedDate set to
        /// now.
        /// </summary>
        public ServiceConfigurationContract GetServiceConfiguration(int serviceId)
        {
            var service = _serviceRepository.GetService(serviceId);

            if (service == null)
            {
                return null;
            }

            var configuration = _serviceRepository.GetServiceConfiguration(serviceId);

            if (configuration == null)
            {
                configuration = new Configuration() {ModifiedDate = DateTime.UtcNow};

                service.Configuration = configuration;

                _serviceRepository.Update(service);
            }

            // A configuration that has just been created may have no item collection, so null
            // becomes an empty list.
            var configurationItems = configuration.ConfigurationItems?.ToList() ?? new List<ConfigurationItem>();

            return new ServiceConfigurationContract()
                       {
                           ServiceId = serviceId, 
                           ModifiedDate = configuration.ModifiedDate,
                           ConfigurationItems = Mapper.Map<IList<ConfigurationItemContract>>(configurationItems),
                       };
        }

        /// <summary>
        /// Returns null for an unknown instance. It creates and saves an empty instance
        /// configuration if none exists, as the service version does. The owning service's items
        /// and the instance's own items are returned in separate lists without merging, and
        /// ModifiedDate is the instance configuration's.
        /// </summary>
        public ServiceInstanceConfigurationContract GetServiceInstanceConfiguration(int serviceInstanceId)
        {
            var serviceInstance = _serviceRepository.GetServiceInstance(serviceInstanceId);

            if (serviceInstance == null)
            {
                return null;
            }
            
            var serviceInstanceConfiguration = _serviceRepository.GetServiceInstanceConfiguration(serviceInstance.Id);

            if (serviceInstanceConfiguration == null)
            {
                serviceInstanceConfiguration = new Configuration() { ModifiedDate = DateTime.UtcNow };

                serviceInstance.Configuration = serviceInstanceConfiguration;

                _serviceRepository.Update(serviceInstance);
            }

            // A service that has no configuration contributes an empty list. Unlike
            // GetServiceConfiguration, this path does not create one.
            var serviceConfiguration = _serviceRepository.GetServiceConfiguration(serviceInstance.Service.Id)?.ConfigurationItems.ToList() ?? new List<ConfigurationItem>();

            var serviceInstancesConfiguration = serviceInstanceConfiguration.ConfigurationItems?.ToList() ?? new List<ConfigurationItem>();

            return new ServiceInstanceConfigurationContract()
                       {
                           ServiceInstanceId = serviceInstanceId,
                           ModifiedDate = serviceInstanceConfiguration.ModifiedDate,
                           ServiceConfigurationItems = Mapper.Map<IList<ConfigurationItemContract>>(serviceConfiguration),
                           ServiceInstanceConfigurationItems = Mapper.Map<IList<ConfigurationItemContract>>(serviceInstancesConfiguration)
                       };
        }

        /// <summary>
        /// Makes the stored items of the service match the request. Items are matched by Name:
        /// unchanged ones are kept, changed ones are deleted and re-added, new ones are added, and
        /// stored names missing from the request are deleted. For example, stored A=1, B=2 with
        /// request A=1, B=3, C=4 keeps A, replaces B and adds C. Returns false only for an unknown
        /// service, and true even when nothing changed.
        /// </summary>
        public bool ChangeServiceConfiguration(ServiceConfigurationContract serviceConfiguration)
        {
            bool changes = false;
            var service = _serviceRepository.GetService(serviceConfiguration.ServiceId);

            if (service == null)
            {
                return false;
            }

            var configuration = _serviceRepository.GetServiceConfiguration(service.Id);

            var currentItems = configuration?.ConfigurationItems.ToList() ?? new List<ConfigurationItem>();

            // ToDictionary throws if two stored items share a Name, so names must be unique within
            // a configuration.
            var dictionary = currentItems.ToDictionary(x => x.Name, y => y);

            var newConfiguration = Mapper.Map<IList<ConfigurationItem>>(serviceConfiguration.ConfigurationItems);

            // The configuration is created before the loop so that every added item has a parent
            // to point to.
            if (configuration == null)
            {
                configuration = new Configuration() {ModifiedDate = DateTime.UtcNow};

                service.Configuration = configuration;

                _serviceRepository.Update(service);
            }

            foreach (var newItem in newConfiguration)
            {
                // An entry is removed from the dictionary once matched. A second incoming item
                // with the same name therefore finds nothing here and is added as well.
                var currentItem = dictionary.ContainsKey(newItem.Name) ? dictionary[newItem.Name] : null;

                if (currentItem != null)
                {
                    dictionary.Remove(newItem.Name);

                    // An unchanged item keeps its existing entity and does not count as a change.
                    if (currentItem.IsValueSame(newItem))
                    {
                        continue;
                    }

                    _serviceRepository.Delete(currentItem);
                }

                changes = true;

                newItem.Configuration = configuration;

                _serviceRepository.Add(newItem);
            }
            
            // Whatever is left in the dictionary was not in the request and is deleted.
            if (dictionary.Values.Any())
            {
                changes = true;

                _serviceRepository.DeleteAll(dictionary.Values);
            }

            // One timestamp is shared by ModifiedDate and every queued command. Each instance of
            // the service gets a ConfigurationChangedCommand, which it receives through
            // GetCommands.
            if (changes)
            {
                var serviceInstances = _serviceRepository.GetServiceInstances(service.Id);
                var date = DateTime.UtcNow;

                configuration.ModifiedDate = date;
                _serviceRepository.Update(configuration);

                foreach (var serviceInstance in serviceInstances)
                {
                    var command = new ConfigurationChangedCommand()
                                      {
                                          ServiceInstance = serviceInstance,
                                          Date = date
                                      };

                    _serviceRepository.Add(command);
                }
            }

            return true;
        }

        /// <summary>
        /// Same diff as ChangeServiceConfiguration, but applied to the instance's own
        /// configuration. Only ServiceInstanceConfigurationItems is read, so the service's items
        /// are never touched. When something changes, a single ConfigurationChangedCommand is
        /// queued for this instance.
        /// </summary>
        public bool ChangeServiceInstanceConfiguration(ServiceInstanceConfigurationSaveContract serviceInstanceConfiguration)
        {
            bool changes = false;
            var serviceInstance = _serviceRepository.GetServiceInstance(serviceInstanceConfiguration.ServiceInstanceId);

            if (serviceInstance == null)
            {
                return false;
            }

            var configuration = _serviceRepository.GetServiceInstanceConfiguration(serviceInstance.Id);
            var currentItems = configuration?.ConfigurationItems.ToList() ?? new List<ConfigurationItem>();
            var dictionary = currentItems.ToDictionary(x => x.Name, y => y);

            var newConfiguration = Mapper.Map<IList<ConfigurationItem>>(serviceInstanceConfiguration.ServiceInstanceConfigurationItems);

            if (configuration == null)
            {
                configuration = new Configuration() { ModifiedDate = DateTime.UtcNow };

                serviceInstance.Configuration = configuration;

                _serviceRepository.Update(serviceInstance);
            }

            foreach (var newItem in newConfiguration)
            {
                var currentItem = dictionary.ContainsKey(newItem.Name) ? dictionary[newItem.Name] : null;

                if (currentItem != null)
                {
                    dictionary.Remove(newItem.Name);

                    if (currentItem.IsValueSame(newItem))
                    {
                        continue;
                    }

                    _serviceRepository.Delete(currentItem);
                }

                changes = true;

                newItem.Configuration = configuration;

                _serviceRepository.Add(newItem);
            }

            if (dictionary.Values.Any())
            {
                changes = true;

                _serviceRepository.DeleteAll(dictionary.Values);
            }

            if (changes)
            {
                // ModifiedDate and the command's Date come from separate UtcNow reads, so they can
                // differ slightly.
                configuration.ModifiedDate = DateTime.UtcNow;
                _serviceRepository.Update(configuration);

                var command = new ConfigurationChangedCommand()
                {
                    ServiceInstance = serviceInstance,
                    Date = DateTime.UtcNow
                };

                _serviceRepository.Add(command);
            }

            return true;
        }

        /// <summary>
        /// True when the repository returns any custom metric for that identifier.
        /// </summary>
        public bool IsCustomMetricRegistered(string customMetricUniqueIndentifier)
        {
            return _serviceRepository.GetCustomMetric(customMetricUniqueIndentifier) != null;
        }

        /// <summary>
        /// Accepts Restart and Stop only for a Running instance, and Start only for a Stopped one;
        /// any other operation value is not guarded. For example, Start on a Running instance
        /// returns without saving anything. When accepted, the instance gets the transitional
        /// status and the time, is saved, and a ChangeStateCommand with the same time is queued for
        /// it.
        /// </summary>
        private void ChangeServiceInstanceStatus(ServiceInstance serviceInstance, ServiceStatusOperationTypeDataContract operation)
        {
            if (operation == ServiceStatusOperationTypeDataContract.Restart && serviceInstance.Status != ServiceStatusType.Running)
            {
                return;
            }

            if (operation == ServiceStatusOperationTypeDataContract.Start && serviceInstance.Status != ServiceStatusType.Stopped)
            {
                return;
            }

            if (operation == ServiceStatusOperationTypeDataContract.Stop && serviceInstance.Status != ServiceStatusType.Running)
            {
                return;
            }

            var date = DateTime.UtcNow;

            // The stored status reflects the requested transition, for example Starting, until the
            // instance reports its real state through ReportServiceInstanceStatus.
            serviceInstance.Status = GetServiceStatusFromStatusChangeOperation(operation);
            serviceInstance.StatusChangedDate = date;

            _serviceRepository.SaveOrUpdate(serviceInstance);

            var command = new ChangeStateCommand()
            {
                ServiceInstance = serviceInstance,
                Date = date,
                OperationType = Mapper.Map<ChangeStateCommandOperationType>(operation)
            };

            _serviceRepository.Add(command);
        }

        /// <summary>
        /// Stop maps directly to Stopped, Start to Starting and Restart to Restarting. Any other
        /// operation value falls back to Running.
        /// </summary>
        private ServiceStatusType GetServiceStatusFromStatusChangeOperation(ServiceStatusOperationTypeDataContract operation)
        {
            switch (operation)
            {
                case ServiceStatusOperationTypeDataContract.Stop:
                    return ServiceStatusType.Stopped;
                case ServiceStatusOperationTypeDataContract.Start:
                    return ServiceStatusType.Starting;
                case ServiceStatusOperationTypeDataContract.Restart:
                    return ServiceStatusType.Restarting;
                default:
                    return ServiceStatusType.Running;
            }
        }
    }
}
