/*
 * Groups SampleNotificationContract entries under one service instance id. Each entry also has its
 * own ServiceInstanceId, and this type does not check it against the outer id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
    [DataContract]
    public class LatestNotificationsContract
    {
        [DataMember]
        public int ServiceInstanceId { get; set; }

        [DataMember]
        public List<SampleNotificationContract> Notifications { get; set; }
    }
}
