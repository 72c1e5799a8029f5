using System.Collections.Generic;
using System.Linq;
using IXREMEX.ManagementService.Contracts.DataContracts;

namespace IXREMEX.WebClient.Helpers
{
    public static class MetricsDataHelper
    {
        /// <summary>
        /// Leaves out the seconds of a chart series that have no value.
        /// </summary>
        public static IEnumerable<NumericMetricDataContract> RemoveGapsFromData(this IEnumerable<NumericMetricDataContract> data)
        {
            // Deferred, so the source is read again on each enumeration; a null source throws
            // ArgumentNullException.
            return data.Where(x => x.Value.HasValue);
        }
    }
}
