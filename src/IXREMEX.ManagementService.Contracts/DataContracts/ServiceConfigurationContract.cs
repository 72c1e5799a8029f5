/*
 * Holds a service's configuration: its id, its last modified date and a list of items. Each item
 * may be any ConfigurationItemContract subclass that the base type declares as known.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class ServiceConfigurationContract
    {
        [DataMember]
        public int ServiceId { get; set; }

        [DataMember]
        public DateTime ModifiedDate { get; set; }

        [DataMember]
        public IList<ConfigurationItemContract> ConfigurationItems { get; set; }
    }
}
