/*
 * Holds one node of a serialized decision tree: a comparison against an optional threshold Value,
 * an optional Output, child nodes in Branches and a link to its owning DecisionTreeEntity. Members
 * are virtual and Id has a protected setter, so a subclass or proxy can override them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
    [DataContract]
    public class DecisionNodeEntity
    {
        private IList<DecisionNodeEntity> _branches;

        [DataMember]
        public virtual int Id { get; protected set; }

        /// <summary>
        /// Parent has no DataMember, so it is not serialized and is null after deserialization.
        /// Links survive transfer only downward, through Branches.
        /// </summary>
        public virtual DecisionNodeEntity Parent { get; set; }

        [DataMember]
        public virtual DecisionTreeEntity Tree { get; set; }

        [DataMember]
        public virtual string ValueType { get; set; }

        [DataMember]
        public virtual double? Value { get; set; }

        [DataMember]
        public virtual ComparisonKindEntity Comparison { get; set; }

        [DataMember]
        public virtual string ComparisonName { get; set; }

        [DataMember]
        public virtual string OutputName { get; set; }

        [DataMember]
        public virtual int? Output { get; set; }

        [DataMember]
        public virtual IList<DecisionNodeEntity> Branches
        {
            get
            {
                // The field can be null after deserialization or after a null is assigned.
                // Creating the list here means that reading Branches never returns null.
                if (_branches == null)
                {
                    _branches = new List<DecisionNodeEntity>();
                }
                return _branches;
            }
            set { _branches = value; }
        }

        /// <summary>
        /// AttributeIndex has no DataMember, so it is not serialized.
        /// </summary>
        public virtual int AttributeIndex { get; set; }
    }
}
