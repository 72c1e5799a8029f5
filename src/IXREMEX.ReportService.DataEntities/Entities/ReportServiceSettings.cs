/*
 * Entity pairing its own Id with a report service id.
 */
namespace IXREMEX.ReportService.DataEntities.Entities
{
    public class ReportServiceSettings
    {
        public virtual int Id { get; set; }
        public virtual int ReportServiceId { get; set; }
    }
}
