/*
 * Registered service instance that adds a service name string.
 */
namespace IXREMEX.ReportService.DataEntities.Entities
{
    public class RegisteredWindowsServiceInstance : RegisteredServiceInstance
    {
        public virtual string ServiceName { get; set; }
    }
}
