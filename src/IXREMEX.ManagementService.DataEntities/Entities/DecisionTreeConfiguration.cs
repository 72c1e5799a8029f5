/*
 * Settings for building a decision tree for one service instance: the input metric types, the
 * computed metrics, the C45 or ID3 algorithm, an OnlyNewIntervals flag, and the resulting tree
 * data.
 */
using System.Collections.Generic;

namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class DecisionTreeConfiguration
    {
        public virtual int Id { get; set; }
        public virtual ServiceInstance ServiceInstance { get; set; }
        public virtual IList<MetricType> MetricTypes { get; set; }
        public virtual IList<ComputedMetric> ComputedMetrics { get; set; }
        public virtual CreateTreeAlgorithm Algorithm { get; set; }
        public virtual bool OnlyNewIntervals { get; set; }
        public virtual DecisionTreeData Tree { get; set; }
    }
}
