/*
 * Feeds the day of the month into a decision tree as a discrete input with 31 possible values. For
 * training it reads the rated samples of the first configured metric type and keeps only the day
 * of each sample's date. For evaluation it uses the day of the first measured sample.
 */
using System.Linq;
using Accord.MachineLearning.DecisionTrees;
using IXREMEX.ManagementService.Core.TreeManagers.Attributes;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Repositories;
using System.Collections.Generic;

namespace IXREMEX.ManagementService.Core.TreeManagers.Interpreters.Custom
{
    [CustomMetricTypeInterpreter(ComputedMetricValueType.DayOfMonth)]
    public class DayOfMonthMetricTypeInterpreter : CustomMetricTypeInterpreterBase
    {
        private readonly ServiceRepository _serviceRepository;

        public DayOfMonthMetricTypeInterpreter(ServiceRepository serviceRepository)
        {
            _serviceRepository = serviceRepository;
        }

        protected override DecisionVariableKind DecisionVariableKind => DecisionVariableKind.Discrete;

        protected override ComputedMetricValueType SupportedValueType => ComputedMetricValueType.DayOfMonth;

        protected override int PossibleValues => 31;

        public override ProcessMetricSamplesResponse PrepareBuildTreeData(int serviceInstanceId, int numberOfSamples)
        {
            var treeSetting = _serviceRepository.GetLastOrCreateTreeConfiguration(serviceInstanceId);
            // The sample query uses the value type of the first entry in the last tree
            // configuration, so an empty MetricTypes list throws here.
            var sampleValues = _serviceRepository.GetAllRatedMetricSamples(serviceInstanceId, treeSetting.MetricTypes[0].ValueType, numberOfSamples);

            // Only MetricSampleValues is filled, and MetricSamplesResultClasses is left null; a
            // sample dated the 5th yields 5.0.
            return new ProcessMetricSamplesResponse
            {
                MetricSampleValues = sampleValues.Select(x => (double)x.Date.Day).ToArray()
            };
        }

        public override double PrepareEvaluateTreeData(List<MetricDataSample> measuredData)
        {
            // An empty list throws, and only the first sample's date is used.
            return measuredData[0].Date.Day;
        }
    }
}
