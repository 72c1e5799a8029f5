using System.Collections.Generic;
using Accord.MachineLearning.DecisionTrees;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.TreeManagers.Interpreters
{
    /// <summary>
    /// Implementations are built by MetricTypeInterpreterFactory through a public constructor
    /// taking only a ServiceRepository. Each must encode a value identically for building and for
    /// evaluating the tree.
    /// </summary>
    public interface IMetricTypeInterpreter
    {
        /// <summary>
        /// Prepares metric data samples for build of decision tree
        /// </summary>
        ProcessMetricSamplesResponse PrepareBuildTreeData(int serviceInstanceId, int numberOfSamples);

        /// <summary>
        /// Prepares metric data samples for evaluation in decision tree
        /// </summary>
        double PrepareEvaluateTreeData(List<MetricDataSample> measuredData);

        /// <summary>
        /// The variable's kind and value range must match the numbers produced by the two Prepare
        /// methods.
        /// </summary>
        DecisionVariable GetDecisionVariable();
    }
}
