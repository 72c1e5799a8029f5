/*
 * Marks a class as the interpreter for one ComputedMetricValueType; MetricTypeInterpreterFactory
 * scans the assembly for this attribute and registers the class under Metric.
 */
using System;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.TreeManagers.Attributes
{
    public class CustomMetricTypeInterpreterAttribute : Attribute
    {
        public CustomMetricTypeInterpreterAttribute(ComputedMetricValueType metric)
        {
            Metric = metric;
        }

        public ComputedMetricValueType Metric { get; }
    }
}
