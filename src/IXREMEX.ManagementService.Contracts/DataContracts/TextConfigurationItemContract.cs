/*
 * Defines a configuration item with a string Value, which is null when unset.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class TextConfigurationItemContract : ConfigurationItemContract
    {
        [DataMember]
        public string Value { get; set; }
    }
}
