/*
 * Severity of a log metric sample; the values 0 to 3 run from Debug up to Error.
 */
namespace IXREMEX.ReportService.DataEntities.Entities
{
    public enum LogLevelType
    {
        Debug,
        Info,
        Warning,
        Error
    }
}
