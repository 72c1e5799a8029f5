/*
 * Records one dated notification for a service instance. ResultClass and LabelType are plain
 * strings, so the serializer does not limit them to enum names.
 */
using System;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
    [DataContract]
    public class SampleNotificationContract
    {
        [DataMember]
        public int ServiceInstanceId { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string ResultClass { get; set; }

        [DataMember]
        public string LabelType { get; set; }
    }
}
