/*
 * Operations a ChangeStateCommand can request: stopping, starting or restarting.
 */
namespace IXREMEX.ReportService.DataEntities.Entities
{
    public enum ChangeStateCommandOperationType
    {
        Stop,
        Start,
        Restart
    }
}
