/*
 * Defines the base of a named, dated configuration setting. Each of the four KnownType subclasses
 * adds a typed Value, and the serialized form records which subclass an item is.
 */
using System;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    [KnownType(typeof(DateConfigurationItemContract))]
    [KnownType(typeof(FloatConfigurationItemContract))]
    [KnownType(typeof(IntegerConfigurationItemContract))]
    [KnownType(typeof(TextConfigurationItemContract))]
    public class ConfigurationItemContract
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime ModifiedDate { get; set; }
    }
}
