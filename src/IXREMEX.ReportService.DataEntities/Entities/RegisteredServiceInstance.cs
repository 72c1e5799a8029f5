/*
 * Entity for a service instance registered with the report service, holding its creation date and
 * a URL string; equality goes by Id alone.
 */
using System;

namespace IXREMEX.ReportService.DataEntities.Entities
{
    public class RegisteredServiceInstance : IEquatable<RegisteredServiceInstance>
    {
        public virtual int Id { get; set; }
        public virtual int ServiceInstanceId { get; set; }
        public virtual DateTime CreatedDate { get; set; }
        public virtual string ReponseTimeCheckUrl { get; set; }

        /// <summary>
        /// Equal whenever the Ids match, even if every other field differs, so two copies of one
        /// row compare equal; a null other gives false.
        /// </summary>
        public virtual bool Equals(RegisteredServiceInstance other)
        {
            return other != null && Id == other.Id;
        }
    }
}
