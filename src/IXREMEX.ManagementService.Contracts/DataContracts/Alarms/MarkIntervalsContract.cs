/*
 * Carries labelled IntervalContract spans for one service instance, together with an overall Start
 * and End. This type does not check that the intervals fall inside that range.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts.Alarms
{
    [DataContract]
    public class MarkIntervalsContract
    {
        [DataMember]
        public int ServiceInstanceId { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        [DataMember]
        public List<IntervalContract> Intervals { get; set; }
    }
}
