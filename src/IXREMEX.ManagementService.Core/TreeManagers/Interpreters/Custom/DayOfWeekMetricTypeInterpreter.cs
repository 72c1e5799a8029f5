/*
 * Decision-tree interpreter that turns samples into a discrete day-of-week variable with seven
 * values, numbered as System.DayOfWeek does: 0 for Sunday through 6 for Saturday. Training values
 * come from the latest rated samples for the first metric type in the service instance's tree
 * configuration. Evaluation uses only the date of the first measured sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Accord.MachineLearning.DecisionTrees;
using IXREMEX.ManagementService.Core.TreeManagers.Attributes;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Repositories;

namespace IXREMEX.ManagementService.Core.TreeManagers.Interpreters.Custom
{
    [CustomMetricTypeInterpreter(ComputedMetricValueType.DayOfWeek)]
    public class DayOfWeekMetricTypeInterpreter : CustomMetricTypeInterpreterBase
    {
        private readonly ServiceRepository _serviceRepository;

        public DayOfWeekMetricTypeInterpreter(ServiceRepository serviceRepository)
        {
            _serviceRepository = serviceRepository;
        }

        protected override DecisionVariableKind DecisionVariableKind
        {
            get { return DecisionVariableKind.Discrete; }
        }

        protected override ComputedMetricValueType SupportedValueType
        {
            get { return ComputedMetricValueType.DayOfWeek; }
        }

        protected override int PossibleValues
        {
            get
            {
                return 7;
            }
        }

        public override ProcessMetricSamplesResponse PrepareBuildTreeData(int serviceInstanceId, int numberOfSamples)
        {
            var treeConfiguration = _serviceRepository.GetLastOrCreateTreeConfiguration(serviceInstanceId);

            // Only the value type of the first configured metric type is used; an empty
            // MetricTypes list throws.
            var entities = _serviceRepository.GetAllRatedMetricSamples(serviceInstanceId, treeConfiguration.MetricTypes[0].ValueType, numberOfSamples);

            return new ProcessMetricSamplesResponse
            {
                MetricSampleValues = entities.Select(x=>(double)x.Date.DayOfWeek).ToArray(),
            };
        }

        public override double PrepareEvaluateTreeData(List<MetricDataSample> measuredData)
        {
            // Reads only the first sample; an empty list throws ArgumentOutOfRangeException.
            return (int)measuredData[0].Date.DayOfWeek;
       }
    }
}
