/*
 * Abstract base giving each metric a name, an identifier and an overridable nullable sample.
 */
#region Using Directives

using System;

#endregion

namespace IXREMEX.ReportService.CustomMetricBase
{
    public abstract class CustomMetric
    {
        public abstract string Name { get; }
        public abstract string UniqueIndentifier { get; }

        /// <summary>
        /// Returns null unless overridden; neither date is read here.
        /// </summary>
        public virtual double? GetSample(DateTime actualDate, DateTime lastRunDate)
        {
            return null;
        }
    }
}
