/*
 * Interprets disk read/write samples as a continuous tree input; StandardMetricTypeInterpreterBase
 * does the fetching, the averaging and the creation of the decision variable.
 */
using Accord.MachineLearning.DecisionTrees;
using IXREMEX.ManagementService.Core.TreeManagers.Attributes;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Repositories;

namespace IXREMEX.ManagementService.Core.TreeManagers.Interpreters.Standard
{
    [MetricTypeInterpreter(MetricValueType.DiskReadWrite)]
    public class DiscMetricTypeInterpreter : StandardMetricTypeInterpreterBase
    {
        /// <summary>
        /// The constructor must keep this single ServiceRepository parameter, because the factory
        /// creates interpreters with Activator.CreateInstance and passes only that repository.
        /// </summary>
        public DiscMetricTypeInterpreter(ServiceRepository serviceRepository)
            : base(serviceRepository)
        {
        }

        protected override MetricValueType SupportedValueType => MetricValueType.DiskReadWrite;
        protected override DecisionVariableKind DecisionVariableKind => DecisionVariableKind.Continuous;
    }
}
