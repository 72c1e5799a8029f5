/*
 * Maps metric types to interpreter classes by scanning this assembly for the two interpreter
 * attributes. It then creates a fresh interpreter for each request through reflection, passing the
 * shared ServiceRepository to its constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using IXREMEX.ManagementService.Core.TreeManagers.Attributes;
using IXREMEX.ManagementService.Core.TreeManagers.Interpreters;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Repositories;

namespace IXREMEX.ManagementService.Core.TreeManagers
{
    public class MetricTypeInterpreterFactory
    {
        /// <summary>
        /// Both maps are static, so every factory instance shares them; each constructor call
        /// rescans the assembly and overwrites the entries.
        /// </summary>
        private static readonly Dictionary<MetricValueType, Type> InterpreterTypes = new Dictionary<MetricValueType, Type>();

        private static readonly Dictionary<ComputedMetricValueType, Type> CustomInterpreterTypes = new Dictionary<ComputedMetricValueType, Type>();

        private readonly ServiceRepository _serviceRepository;

        public MetricTypeInterpreterFactory(ServiceRepository serviceRepository)
        {
            _serviceRepository = serviceRepository;
            InitializeInterpreterTypes();
        }

        private void InitializeInterpreterTypes()
        {
            foreach (var type in typeof(MetricTypeInterpreterFactory).Assembly.GetTypes())
            {
                var attribute = type.GetCustomAttribute<MetricTypeInterpreterAttribute>(true);
                if (attribute != null)
                {
                    // If two classes carry the same metric, the one that GetTypes enumerates last
                    // replaces the earlier entry.
                    InterpreterTypes[attribute.Metric] = type;
                }
                var customAttribute = type.GetCustomAttribute<CustomMetricTypeInterpreterAttribute>(true);
                if (customAttribute != null)
                {
                    CustomInterpreterTypes[customAttribute.Metric] = type;
                }
            }
        }

        public IMetricTypeInterpreter GetInterpreterByType(MetricValueType metricValueType)
        {
            // A type with no registered interpreter throws KeyNotFoundException; the registered
            // class needs a public constructor that takes just a ServiceRepository.
            return (IMetricTypeInterpreter)Activator.CreateInstance(InterpreterTypes[metricValueType], _serviceRepository);
        }

        public IMetricTypeInterpreter GetInterpreterByType(ComputedMetricValueType metricValueType)
        {
            return (IMetricTypeInterpreter)Activator.CreateInstance(CustomInterpreterTypes[metricValueType], _serviceRepository);
        }
    }
}
