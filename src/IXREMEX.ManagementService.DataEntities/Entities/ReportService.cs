/*
 * A reporting agent known by its Id, with its hardware configuration.
 */
namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class ReportService
    {
        public virtual int Id { get; set; }
        public virtual HardwareConfiguration HardwareConfiguration { get; set; }
    }
}
