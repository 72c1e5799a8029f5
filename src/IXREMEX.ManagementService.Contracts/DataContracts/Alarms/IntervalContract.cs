/*
 * Describes a time span from Start to End, with an Id and a label given both as a
 * ResultClassContract value and as LabelName text. MarkIntervalsContract carries lists of these.
 */
using System;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
    [DataContract]
    public class IntervalContract
    {
        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        [DataMember]
        public ResultClassContract Label { get; set; }

        [DataMember]
        public string LabelName { get; set; }

        [DataMember]
        public int Id { get; set; }
    }
}
