/*
 * Defines a configuration item with a double Value, which is zero when unset.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class FloatConfigurationItemContract : ConfigurationItemContract
    {
        [DataMember]
        public double Value { get; set; }
    }
}
