/*
 * A command that also carries which operation, stop, start or restart, the instance should
 * undergo.
 */
namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class ChangeStateCommand : Command
    {
        public virtual ChangeStateCommandOperationType OperationType { get; set; }
    }
}
