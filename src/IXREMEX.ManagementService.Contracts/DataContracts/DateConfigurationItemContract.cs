/*
 * Defines a configuration item with a DateTime Value. The field is not nullable, so it defaults to
 * DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class DateConfigurationItemContract : ConfigurationItemContract
    {
        [DataMember]
        public DateTime Value { get; set; }
    }
}
