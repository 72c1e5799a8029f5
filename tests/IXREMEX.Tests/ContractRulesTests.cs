/*
 * Checks, for each TreeConfigurationMetricDataTypeContract and ComputedMetricDataTypeContract
 * member, that a value type with the same name exists and that MetricTypeInterpreterFactory gives
 * it an interpreter whose decision variable has that name.
 */
using System;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.Contracts.DataContracts.Alarms;
using IXREMEX.ManagementService.Core.TreeManagers;
using IXREMEX.ManagementService.DataEntities.Entities;
using Xunit;

namespace IXREMEX.Tests
{
    public class ContractRulesTests
    {
        [Fact]
        public void InterpreterFactoryServesEveryMetricATreeConfigurationCanName()
        {
            var factory = new MetricTypeInterpreterFactory(null);
            foreach (TreeConfigurationMetricDataTypeContract metric in Enum.GetValues(typeof(TreeConfigurationMetricDataTypeContract)))
            {
                // Enum.Parse throws ArgumentException when a contract member has no value type of
                // the same name, which fails the test.
                var valueType = (MetricValueType)Enum.Parse(typeof(MetricValueType), metric.ToString());
                Assert.Equal(valueType.ToString(), factory.GetInterpreterByType(valueType).GetDecisionVariable().Name);
            }
            foreach (ComputedMetricDataTypeContract metric in Enum.GetValues(typeof(ComputedMetricDataTypeContract)))
            {
                var valueType = (ComputedMetricValueType)Enum.Parse(typeof(ComputedMetricValueType), metric.ToString());
                Assert.Equal(valueType.ToString(), factory.GetInterpreterByType(valueType).GetDecisionVariable().Name);
            }
        }
    }
}
