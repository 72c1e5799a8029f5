/*
 * Marks a class as the interpreter for one MetricValueType; MetricTypeInterpreterFactory finds it
 * by reflection and keys the class by Metric.
 */
using System;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.TreeManagers.Attributes
{
    public class MetricTypeInterpreterAttribute : Attribute
    {
        public MetricTypeInterpreterAttribute(MetricValueType metric)
        {
            Metric = metric;
        }

        public MetricValueType Metric { get; }
    }
}
