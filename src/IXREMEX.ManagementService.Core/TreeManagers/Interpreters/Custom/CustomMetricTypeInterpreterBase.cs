using System.Collections.Generic;
using Accord.MachineLearning.DecisionTrees;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.TreeManagers.Interpreters.Custom
{
    /// <summary>
    /// Subclasses supply the value type, whose name also names the decision variable, and the
    /// variable kind.
    /// </summary>
    public abstract class CustomMetricTypeInterpreterBase : IMetricTypeInterpreter
    {
        /// <summary>
        /// Indicates supported metric value type
        /// </summary>
        protected abstract ComputedMetricValueType SupportedValueType { get; }

        /// <summary>
        /// Gets kind of variables that can be used by decision tree
        /// </summary>
        protected abstract DecisionVariableKind DecisionVariableKind { get; }

        public DecisionVariable GetDecisionVariable()
        {
            // Only discrete variables take their range from PossibleValues; other kinds pass just
            // the kind.
            return DecisionVariableKind == DecisionVariableKind.Discrete
                ? new DecisionVariable(SupportedValueType.ToString(), PossibleValues)
                : new DecisionVariable(SupportedValueType.ToString(), DecisionVariableKind);
        }

        /// <summary>
        /// Prepares metric data samples for build of decision tree
        /// </summary>
        /// <param name="serviceInstanceId">Service instance Id</param>
        /// <param name="numberOfSamples"> Number of metric samples to prepare data for</param>
        public abstract ProcessMetricSamplesResponse PrepareBuildTreeData(int serviceInstanceId, int numberOfSamples);

        /// <summary>
        /// Prepares metric data samples for evaluation in decision tree
        /// </summary>
        /// <param name="measuredData">Measured data to be preprocessed before passing it to evaluation ad decision tree</param>
        public abstract double PrepareEvaluateTreeData(List<MetricDataSample> measuredData);

        /// <summary>
        /// Read only for discrete variables; subclasses that don't override it get 0.
        /// </summary>
        protected virtual int PossibleValues
        {
            get { return 0; }
        }
    }
}
