/*
 * A built tree stored as three byte arrays and linked back to the configuration, which points to
 * it through Tree.
 */
namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class DecisionTreeData
    {
        public virtual int Id { get; set; }
        public virtual DecisionTreeConfiguration TreeConfiguration { get; set; }
        public virtual byte[] Data { get; set; }
        public virtual byte[] Codification { get; set; }
        public virtual byte[] Metrics { get; set; }
    }
}
