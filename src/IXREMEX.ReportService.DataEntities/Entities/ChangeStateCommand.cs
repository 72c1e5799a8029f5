/*
 * Command that asks for a state change and carries which change to perform.
 */
namespace IXREMEX.ReportService.DataEntities.Entities
{
    public class ChangeStateCommand : Command
    {
        public virtual ChangeStateCommandOperationType OperationType { get; set; }
    }
}
