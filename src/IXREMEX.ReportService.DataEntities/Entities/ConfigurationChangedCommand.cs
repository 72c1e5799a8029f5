/*
 * Command subtype with no extra data, so its type alone marks a configuration change.
 */
namespace IXREMEX.ReportService.DataEntities.Entities
{
    public class ConfigurationChangedCommand : Command
    {
    }
}
