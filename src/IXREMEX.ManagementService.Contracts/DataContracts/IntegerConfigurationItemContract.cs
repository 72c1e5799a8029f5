/*
 * Defines a configuration item with an int Value, which is zero when unset.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class IntegerConfigurationItemContract : ConfigurationItemContract
    {

        [DataMember]
        public int Value { get; set; }
    }
}
