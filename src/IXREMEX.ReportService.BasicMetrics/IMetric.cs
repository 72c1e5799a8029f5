/*
 * A metric source that returns its samples for a given date; one call may yield several sample
 * contracts.
 */
using System;
using System.Collections.Generic;
using IXREMEX.ManagementService.Contracts.DataContracts;

namespace IXREMEX.ReportService.BasicMetrics
{
    public interface IMetric
    {
        IEnumerable<MetricDataContract> GetSample(DateTime date);
    }
}
