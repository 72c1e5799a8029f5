/*
 * Defines a command that adds a stop, start or restart operation. A KnownType entry on
 * CommandDataContract lets it be sent wherever the base command type is declared.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class ChangeStateCommandDataContract : CommandDataContract
    {
        [DataMember]
        public ServiceStatusOperationTypeDataContract OperationType { get; set; }
    }
}
