/*
 * Pairs each metric data type contract and each computed metric data type contract with an
 * IsSelected flag, and gathers both lists under one service instance. The flags are plain booleans
 * that default to false, and the lists stay null until assigned.
 */
using System.Collections.Generic;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;

namespace IXREMEX.WebClient.Models.TreeConfiguration
{
    public class TreeConfigurationEnumModel
    {
        public ServiceInstanceContract ServiceInstance { get; set; }
        public List<MetricDataTypeEnumModel> MetricValueTypes { get; set; }
        public List<ComputedMetricDataTypeEnumModel> ComputedMetricValueTypes { get; set; }
    }

    public class MetricDataTypeEnumModel
    {
        public TreeConfigurationMetricDataTypeContract MetricDataType { get; set; }
        public bool IsSelected { get; set; }
    }

    public class ComputedMetricDataTypeEnumModel
    {
        public ComputedMetricDataTypeContract ComputedMetricDataType { get; set; }
        public bool IsSelected { get; set; }
    }
}
