/*
 * Kinds of metric values; explicit numbers keep each value fixed, so Log stays 90 whatever the
 * member order.
 */
namespace IXREMEX.ReportService.DataEntities.Entities
{
    public enum MetricValueType
    {
        Cpu = 0,
        UsedMemoryPercentage = 1,
        UsedMemory = 2,
        AvailableMemory = 3,
        TotalMemory = 4,
        ThreadCount = 5,
        ProcessCount = 6,
        DiskReadWrite = 7,
        ResponseTime = 80,
        Log = 90,
        Custom = 100,
    }
}
