/*
 * A named service with its configuration, where equality through IEquatable<Service> depends on Id
 * alone.
 */
using System;

namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class Service : IEquatable<Service>
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual Configuration Configuration { get; set; }

        /// <summary>
        /// Two services with the same Id are equal here even if their names differ, and a null
        /// argument gives false.
        /// </summary>
        public virtual bool Equals(Service other)
        {
            return other != null && Id == other.Id;
        }
    }
}
