/*
 * Data contract that bundles a trained Accord decision tree with its codification, decision
 * variables and tree configuration, so they serialize as one unit.
 */
using System.Runtime.Serialization;
using Accord.MachineLearning.DecisionTrees;
using Accord.Statistics.Filters;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.DataManagers.Model.Alarm
{
    [DataContract]
    public class DecisionTreeDataDto
    {
        [DataMember]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual DecisionTree Data { get; set; }

        [DataMember]
        public virtual Codification Codification { get; set; }

        [DataMember]
        public virtual DecisionVariable[] Metrics { get; set; }

        [DataMember]
        public DecisionTreeConfiguration TreeConfiguration { get; set; }
    }
}
