/*
 * Carries one interpreter's training column: one value per sample and, where set, each sample's
 * result class at the same index.
 */
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.TreeManagers.Interpreters

{
    public class ProcessMetricSamplesResponse
    {
        public double[] MetricSampleValues { get; set; }

        public MetricDataSampleResultClass?[] MetricSamplesResultClasses { get; set; }
    }
}
