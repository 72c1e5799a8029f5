/*
 * Subclasses only name a MetricValueType and a decision-variable kind. This class turns stored
 * samples of that type into a training column with aligned result classes, averages measured data
 * for evaluation and builds the matching DecisionVariable.
 */
using System.Collections.Generic;
using System.Linq;
using Accord.MachineLearning.DecisionTrees;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Repositories;

namespace IXREMEX.ManagementService.Core.TreeManagers.Interpreters.Standard
{
    public abstract class StandardMetricTypeInterpreterBase : IMetricTypeInterpreter
    {
        private readonly ServiceRepository _serviceRepository;

        public StandardMetricTypeInterpreterBase(ServiceRepository serviceRepository)
        {
            _serviceRepository = serviceRepository;
        }

        protected abstract MetricValueType SupportedValueType { get; }
        protected abstract DecisionVariableKind DecisionVariableKind { get; }

        protected virtual int PossibleValues => 0;

        public ProcessMetricSamplesResponse PrepareBuildTreeData(int serviceInstanceId, int numberOfSamples)
        {
            var samples = _serviceRepository.GetAllRatedMetricSamples(serviceInstanceId, SupportedValueType, numberOfSamples);

            // Values and result classes come from the same sample sequence in the same order, so
            // index i in both arrays describes one sample.
            return new ProcessMetricSamplesResponse
            {
                MetricSampleValues = samples.Select(x => x.NumericValue).ToArray(),
                MetricSamplesResultClasses = samples.Select(x => x.ResultClass).ToArray()
            };
        }

        public double PrepareEvaluateTreeData(List<MetricDataSample> measuredData)
        {
            // Averages the numeric values of the samples whose metric type matches; values 10, 20
            // and 30 give 20. With no match it returns 0, and a matching sample that is not a
            // NumericMetricDataSample throws InvalidCastException.
            foreach (var item in measuredData.GroupBy(x => x.MeasuredMetric.MetricType.ValueType))
            {
                if (item.Key.Equals(SupportedValueType))
                {
                    return item.Sum(item1 => ((NumericMetricDataSample)item1).NumericValue) / item.Count();
                }
            }
            return 0;
        }

        public DecisionVariable GetDecisionVariable()
        {
            // A discrete variable needs a count of possible values, which is 0 unless a subclass
            // overrides it.
            if (DecisionVariableKind == DecisionVariableKind.Discrete)
            {
                return new DecisionVariable(SupportedValueType.ToString(), PossibleValues);
            }
            return new DecisionVariable(SupportedValueType.ToString(), DecisionVariableKind);
        }
    }
}
