/*
 * Enumerations for entity states and kinds. Members with explicit numbers keep their values fixed;
 * LogLevelType and MetricDataType count from 0 in declaration order, so reordering their members
 * changes their numeric values.
 */
namespace IXREMEX.ManagementService.DataEntities.Entities
{
    public enum ServiceStatusType
    {
        NotAvailable = 0,
        Stopped = 1,
        Running = 2,
        Stopping = 3,
        Starting = 4,
        Restarting = 5
    }

    public enum ChangeStateCommandOperationType
    {
        Stop = 0,
        Start = 1,
        Restart = 2
    }

    /// <summary>
    /// Declares the same members in the same order as LogLevelTypeBackupContract.
    /// </summary>
    public enum LogLevelType
    {
        Debug,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// The values jump from 7 to 80, 90 and 100, so new basic metrics can take numbers in the gap
    /// without touching the later ones.
    /// </summary>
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
        Custom = 100
    }

    public enum MetricDataType
    {
        Numeric,
        Log
    }

    public enum ComputedMetricValueType
    {
        DayOfWeek = 0,
        DayOfMonth = 1
    }

    public enum MetricDataSampleResultClass
    {
        Ok = 0,
        Warning = 1,
        Error = 2,
        Fatal = 3
    }

    public enum CreateTreeAlgorithm
    {
        C45 = 0,
        ID3 = 1
    }
}
