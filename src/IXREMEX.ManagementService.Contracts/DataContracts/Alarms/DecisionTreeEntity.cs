/*
 * Holds a tree's id and configuration. Nodes point to their tree through DecisionNodeEntity.Tree,
 * but the tree keeps no list of nodes.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
    [DataContract]
    public class DecisionTreeEntity
    {
        [DataMember]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual TreeConfigurationContract Configuration { get; set; }
    }
}
