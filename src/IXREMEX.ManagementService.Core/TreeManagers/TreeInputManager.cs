/*
 * Builds decision-tree inputs from per-metric interpreters. For training it gathers one column of
 * sample values per requested standard type, then per custom type, takes the labels from the first
 * response and transposes the columns into one row per sample. For evaluation it asks the
 * interpreters, in the same order, for one value each and attaches a date and log samples.
 */
using System.Collections.Generic;
using System.Linq;
using IXREMEX.ManagementService.Core.TreeManagers.Interpreters;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.TreeManagers
{
    public class TreeInputManager
    {
        private readonly MetricTypeInterpreterFactory _valueInterpretersFactory;

        public TreeInputManager(MetricTypeInterpreterFactory valueInterpretersFactory)
        {
            _valueInterpretersFactory = valueInterpretersFactory;
        }

        private static double[][] TransposeRowsAndColumns(double[][] selectedSampleValues)
        {
            var rowcount = selectedSampleValues.Length;
            // Assumes at least one row and that no row is shorter than the first; for 2 metrics
            // with 3 samples each, the 2x3 input becomes 3 rows of 2 values.
            var colcount = selectedSampleValues[0].Length;

            var ret = new double[colcount][];
            for (var col = 0; col < colcount; col++)
            {
                ret[col] = new double[rowcount];
                for (var row = 0; row < rowcount; row++)
                    ret[col][row] = selectedSampleValues[row][col];
            }
            return ret;
        }

        public ProcessAllSamplesResponse PrepareBuildTreeData(int serviceInstanceId,
            List<MetricValueType> metricValueTypes, List<ComputedMetricValueType> customMetricValueTypes, int numberOfSamples)
        {
            // Standard types come first and custom types after, which fixes the column order;
            // evaluation keeps the same order, so each value lands in the column it was trained
            // on.
            var values = metricValueTypes
                .Select(metricValueType =>
                    _valueInterpretersFactory.GetInterpreterByType(metricValueType)
                        .PrepareBuildTreeData(serviceInstanceId, numberOfSamples)).ToList();

            values.AddRange(customMetricValueTypes.Select(metricValueType =>
                _valueInterpretersFactory.GetInterpreterByType(metricValueType)
                    .PrepareBuildTreeData(serviceInstanceId, numberOfSamples)).ToList());

            // Labels come only from the first response, which belongs to the first standard type
            // when any is requested; custom interpreters such as the day-of-month one leave result
            // classes null.
            var data = new ProcessAllSamplesResponse
            {
                Inputs = values.Select(x => x.MetricSampleValues).ToArray(),

                // we assume that all metricValues are "synchronized" (made at the same time); so i will only ask for one sample
                Labels = values[0].MetricSamplesResultClasses.Select(x => x.ToString()).ToArray()
            };


            // transpose it
            data.Inputs = TransposeRowsAndColumns(data.Inputs);
            return data;
        }

        public DecisionTreeSingleInputData PrepareEvaluateTreeData(List<MetricDataSample> measuredData, List<MetricValueType> metricValueTypes, List<ComputedMetricValueType> customMetricValueTypes)
        {
            var input = new List<double>();
            input.AddRange(metricValueTypes.Select(type => _valueInterpretersFactory.GetInterpreterByType(type).PrepareEvaluateTreeData(measuredData)));
            input.AddRange(customMetricValueTypes.Select(type => _valueInterpretersFactory.GetInterpreterByType(type).PrepareEvaluateTreeData(measuredData)));

            // Date is taken from the first measured sample, so an empty list throws.
            return new DecisionTreeSingleInputData {
                Input =  input.ToArray(),
                Date = measuredData[0].Date,
                LogSamples = GetLogs(measuredData)
            };
        }

        /// <summary>
        /// Keeps the earliest sample for each log level; Error logs at 10:00 and 10:05 plus one
        /// Warning yield the 10:00 Error and the Warning.
        /// </summary>
        private List<LogMetricDataSample> GetLogs(List<MetricDataSample> measuredData)
        {
            return measuredData.OfType<LogMetricDataSample>().ToList()
                .GroupBy(x => x.LogLevelType, (key, g) => g
                    .OrderBy(e => e.Date)
                    .First())
                .ToList();
        }
    }
    public class ProcessAllSamplesResponse
    {
        public double[][] Inputs { get; set; }
        public string[] Labels { get; set; }
    }

    public class DecisionTreeSingleInputData
    {
        public double[] Input { get; set; }
        public System.DateTime Date { get; set; }

        public List<LogMetricDataSample> LogSamples { get; set; }
    }
}
