/*
 * Defines a base command with an id, a target service instance and a date. The KnownType
 * attributes let the serializer send either listed subclass wherever this type is declared.
 */
using System;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    [KnownType(typeof(ChangeStateCommandDataContract))]
    [KnownType(typeof(ConfigurationChangedCommandDataContract))]
    public class CommandDataContract
    {
        [DataMember]
        public int CommmandId { get; set; }

        [DataMember]
        public int ServiceInstanceId { get; set; }

        [DataMember]
        public DateTime Date { get; set; }
    }
}
