/*
 * Records a date range and the blob key string under which the backed-up samples of that range are
 * stored.
 */
using System;

namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public class MetricsDataSamplesBackupRecord
    {
        public virtual int Id { get; set; }
        public virtual DateTime DateFrom { get; set; }
        public virtual DateTime DateTo { get; set; }
        public virtual string BlobKey { get; set; }
    }
}
