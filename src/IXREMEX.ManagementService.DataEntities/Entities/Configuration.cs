/*
 * A set of configuration items plus the time it was last modified; services and service instances
 * each point to one.
 */
using System;
using System.Collections.Generic;

namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class Configuration
    {
        public virtual int Id { get; set; }
        public virtual DateTime ModifiedDate { get; set; }
        public virtual IList<ConfigurationItem> ConfigurationItems { get; set; }
    }
}
