/*
 * A command carrying nothing beyond the base command's target instance and date.
 */
namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class ConfigurationChangedCommand : Command
    {
    }
}
