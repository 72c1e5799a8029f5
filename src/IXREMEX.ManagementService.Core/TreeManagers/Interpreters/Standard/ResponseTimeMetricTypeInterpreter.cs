/*
 * Declares the continuous interpreters for response time, process count, thread count, total
 * memory, used memory, used memory percentage and CPU. Each class only names its MetricValueType
 * and the Continuous kind. StandardMetricTypeInterpreterBase fetches rated samples of that type
 * for training, averages the matching measurements for evaluation and builds a decision variable
 * named after the type. MetricTypeInterpreterFactory discovers each class through its attribute
 * and instantiates it with a ServiceRepository.
 */
using Accord.MachineLearning.DecisionTrees;
using IXREMEX.ManagementService.Core.TreeManagers.Attributes;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Repositories;

namespace IXREMEX.ManagementService.Core.TreeManagers.Interpreters.Standard
{
    /// <summary>
    /// Because the kind is Continuous, the base class ignores PossibleValues and builds the
    /// decision variable from the kind, so no count override is needed.
    /// </summary>
    [MetricTypeInterpreter(MetricValueType.ResponseTime)]
    public class ResponseTimeMetricTypeInterpreter : StandardMetricTypeInterpreterBase
    {
        public ResponseTimeMetricTypeInterpreter(ServiceRepository serviceRepository)
            : base(serviceRepository)
        {
        }
        protected override MetricValueType SupportedValueType => MetricValueType.ResponseTime;
        protected override DecisionVariableKind DecisionVariableKind => DecisionVariableKind.Continuous;
    }

    /// <summary>
    /// Process counts are whole numbers but are still treated as a continuous variable, so
    /// evaluation averages them; samples of 3 and 4 processes give 3.5.
    /// </summary>
    [MetricTypeInterpreter(MetricValueType.ProcessCount)]
    public class ProcessCountMetricTypeInterpreter : StandardMetricTypeInterpreterBase
    {
        public ProcessCountMetricTypeInterpreter(ServiceRepository serviceRepository)
            : base(serviceRepository)
        {
        }

        protected override MetricValueType SupportedValueType => MetricValueType.ProcessCount;
        protected override DecisionVariableKind DecisionVariableKind => DecisionVariableKind.Continuous;
    }

    [MetricTypeInterpreter(MetricValueType.ThreadCount)]
    public class ThreadCountMetricTypeInterpreter : StandardMetricTypeInterpreterBase
    {
        public ThreadCountMetricTypeInterpreter(ServiceRepository serviceRepository)
            : base(serviceRepository)
        {
        }

        protected override MetricValueType SupportedValueType => MetricValueType.ThreadCount;
        protected override DecisionVariableKind DecisionVariableKind => DecisionVariableKind.Continuous;
    }
    
    /// <summary>
    /// If the attribute and SupportedValueType ever differ, a request for one metric type returns
    /// an interpreter that reads and names another type.
    /// </summary>
    [MetricTypeInterpreter(MetricValueType.TotalMemory)]
    public class TotalMemoryMetricTypeInterpreter : StandardMetricTypeInterpreterBase
    {
        public TotalMemoryMetricTypeInterpreter(ServiceRepository serviceRepository)
            : base(serviceRepository)
        {
        }

        protected override MetricValueType SupportedValueType => MetricValueType.TotalMemory;
        protected override DecisionVariableKind DecisionVariableKind => DecisionVariableKind.Continuous;
    }

    [MetricTypeInterpreter(MetricValueType.UsedMemory)]
    public class UsedMemoryMetricTypeInterpreter : StandardMetricTypeInterpreterBase
    {
        public UsedMemoryMetricTypeInterpreter(ServiceRepository serviceRepository)
            : base(serviceRepository)
        {
        }

        protected override MetricValueType SupportedValueType => MetricValueType.UsedMemory;
        protected override DecisionVariableKind DecisionVariableKind => DecisionVariableKind.Continuous;
    }

    [MetricTypeInterpreter(MetricValueType.UsedMemoryPercentage)]
    public class UsedMemoryPercentageMetricTypeInterpreter : StandardMetricTypeInterpreterBase
    {
        public UsedMemoryPercentageMetricTypeInterpreter(ServiceRepository serviceRepository)
            : base(serviceRepository)
        {
        }

        protected override MetricValueType SupportedValueType => MetricValueType.UsedMemoryPercentage;
        protected override DecisionVariableKind DecisionVariableKind => DecisionVariableKind.Continuous;
    }

    /// <summary>
    /// The decision variable for this class is named "Cpu", the enum member's name as returned by
    /// ToString.
    /// </summary>
    [MetricTypeInterpreter(MetricValueType.Cpu)]
    public class CpuMetricTypeInterpreter : StandardMetricTypeInterpreterBase
    {
        public CpuMetricTypeInterpreter(ServiceRepository serviceRepository)
            : base(serviceRepository)
        {
        }

        protected override MetricValueType SupportedValueType => MetricValueType.Cpu;
        protected override DecisionVariableKind DecisionVariableKind => DecisionVariableKind.Continuous;
    }
}
