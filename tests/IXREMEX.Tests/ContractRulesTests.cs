using System;
using System.Linq;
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
                var valueType = (MetricValueType)Enum.Parse(typeof(MetricValueType), metric.ToString());
                Assert.Equal(valueType.ToString(), factory.GetInterpreterByType(valueType).GetDecisionVariable().Name);
            }
            foreach (ComputedMetricDataTypeContract metric in Enum.GetValues(typeof(ComputedMetricDataTypeContract)))
            {
                var valueType = (ComputedMetricValueType)Enum.Parse(typeof(ComputedMetricValueType), metric.ToString());
                Assert.Equal(valueType.ToString(), factory.GetInterpreterByType(valueType).GetDecisionVariable().Name);
            }
        }

        [Fact]
        public void FilterItemsAreEqualOnEveryFieldAndNameCustomMetricsInTheirText()
        {
            Func<MetricDataFilterItemContract> item = () => new MetricDataFilterItemContract
            {
                MetricDataType = MetricDataTypeContract.Custom,
                CustomMetricUniqueIndentifier = "queue",
                Id = 4,
                SourceMode = MetricDataFilterItemSourceModeContract.ServiceInstance,
                DataMode = MetricDataFilterItemDataModeContract.Average
            };
            Assert.Equal(item(), item());
            Assert.Equal(item().GetHashCode(), item().GetHashCode());
            var other = item();
            other.DataMode = MetricDataFilterItemDataModeContract.All;
            Assert.NotEqual(item(), other);
            Assert.Equal("ServiceInstance_4_Average_Custom_queue", item().ToString());
            other.MetricDataType = MetricDataTypeContract.Cpu;
            Assert.Equal("ServiceInstance_4_All_Cpu", other.ToString());
        }
    }
}
