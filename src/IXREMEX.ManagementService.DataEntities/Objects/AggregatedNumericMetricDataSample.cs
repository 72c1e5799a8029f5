/*
 * A date paired with a nullable number, so an aggregated point may have no value.
 */
using System;

namespace IXREMEX.ManagementService.DataEntities.Objects
{
    public class AggregatedNumericMetricDataSample
    {
        public DateTime Date { get; set; }
        public double? NumericValue { get; set; }
    }
}
