/*
 * Interprets available-memory samples as a continuous tree input.
 * StandardMetricTypeInterpreterBase supplies the fetching, the averaging and the decision
 * variable.
 */
using Accord.MachineLearning.DecisionTrees;
using IXREMEX.ManagementService.Core.TreeManagers.Attributes;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Repositories;

namespace IXREMEX.ManagementService.Core.TreeManagers.Interpreters.Standard
{
    /// <summary>
    /// The attribute value and SupportedValueType must agree, because the factory looks the class
    /// up by the attribute while the base class queries samples by SupportedValueType.
    /// </summary>
    [MetricTypeInterpreter(MetricValueType.AvailableMemory)]
    public class AvailableMemoryMetricTypeInterpreter : StandardMetricTypeInterpreterBase
    {
        public AvailableMemoryMetricTypeInterpreter(ServiceRepository serviceRepository)
            : base(serviceRepository)
        {
        }

        protected override MetricValueType SupportedValueType => MetricValueType.AvailableMemory;
        protected override DecisionVariableKind DecisionVariableKind => DecisionVariableKind.Continuous;
    }
}
