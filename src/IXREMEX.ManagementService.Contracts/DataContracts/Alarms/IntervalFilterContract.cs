/*
 * Holds query options keyed by Id: optional DateFrom and DateTo bounds and an optional Count,
 * which are null when unset, plus a Last flag that defaults to false.
 */
using System;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
    [DataContract]
    public class IntervalFilterContract
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public DateTime? DateFrom { get; set; }

        [DataMember]
        public DateTime? DateTo { get; set; }

        [DataMember]
        public int? Count { get; set; }

        [DataMember]
        public bool Last { get; set; }
    }
}
