/*
 * Data holders with no logic of their own. Most bundle a service contract, often with one of its
 * service instance contracts, alongside other data such as measured metric lists, a hardware
 * configuration, a decision tree root with its tree configuration, or sample notifications. Every
 * list and reference starts null until assigned, so readers must allow for missing data.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;

namespace IXREMEX.WebClient.Models
{
    public class NavigationBarModel
    {
        public List<ServiceContract> Services { get; set; }
    }

    public class DashboardModel
    {
        public List<ServiceContract> Services { get; set; }
    }

    public class ServiceModel
    {
        public ServiceContract Service { get; set; }
        public List<ServiceInstanceContract> ServiceInstances { get; set; }
        public List<MeasuredMetricDataContract> Metrics { get; set; }
    }

    public class ServiceInstanceModel
    {
        public ServiceContract Service { get; set; }
        public ServiceInstanceContract ServiceInstance { get; set; }
        public List<MeasuredMetricDataContract> Metrics { get; set; }
        public HardwareConfigurationContract HardwareConfiguration { get; set; }
    }

    public class NewServiceModel
    {
        /// <summary>
        /// MVC model binding marks the model invalid when Name is null, empty or only whitespace,
        /// because Required allows no empty strings by default.
        /// </summary>
        [Required]
        public string Name { get; set; }
    }

    public class ServiceConfigurationModel
    {
        public ServiceContract Service { get; set; }
    }

    public class ServiceInstanceConfigurationModel
    {
        public ServiceContract Service { get; set; }
        public ServiceInstanceContract ServiceInstance { get; set; }
    }

    /// <summary>
    /// Value is untyped, and Type carries the type only as text; nothing here converts one into the
    /// other or checks that they agree.
    /// </summary>
    public class ConfigurationItemModel
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public string Type { get; set; }
    }

    public class ConfigurationSaveModel
    {
        public int Id { get; set; }
        public List<ConfigurationItemModel> Items { get; set; }
    }

    public class TreeModel
    {
        public ServiceContract Service { get; set; }
        public ServiceInstanceContract ServiceInstance { get; set; }
        public DecisionNodeEntity Root { get; set; }
        public TreeConfigurationContract TreeConfiguration { get; set; }
    }

    public class NotificationsModel
    {
        public ServiceContract Service { get; set; }
        public ServiceInstanceContract ServiceInstance { get; set; }
        public List<SampleNotificationContract> Notifications { get; set; }
    }

    public class AlarmServiceInstanceModel
    {
        public ServiceContract Service { get; set; }
        public ServiceInstanceContract ServiceInstance { get; set; }
    }
}
