/*
 * Defines two messages for instance settings. The save message carries only the instance's own
 * items. The other message also carries the service-level items and a modified date, and keeps the
 * two levels in separate lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class ServiceInstanceConfigurationSaveContract
    {
        [DataMember]
        public int ServiceInstanceId { get; set; }

        [DataMember]
        public IList<ConfigurationItemContract> ServiceInstanceConfigurationItems { get; set; }
    }

    [DataContract]
    public class ServiceInstanceConfigurationContract
    {
        [DataMember]
        public int ServiceInstanceId { get; set; }

        [DataMember]
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Holds the service-level items, kept apart from the instance's own items in the next
        /// list.
        /// </summary>
        [DataMember]
        public IList<ConfigurationItemContract> ServiceConfigurationItems { get; set; }

        [DataMember]
        public IList<ConfigurationItemContract> ServiceInstanceConfigurationItems { get; set; }
    }
}
