/*
 * Builds a hardware description from total memory in MiB, the logical processor count from
 * Environment, and the name of the first processor that WMI reports.
 */
using System;
using System.Linq;
using System.Management;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ReportService.BasicMetrics.Core;

namespace IXREMEX.ReportService.Core.Utils
{
    public class HardwareInformationCreator
    {
        public static HardwareConfigurationContract CreateHwInfo()
        {
            long totalMemory = PerformanceInfo.GetTotalMemoryInMiB();
            int cpus = Environment.ProcessorCount;

            string processorName;
            using (var searcher = new ManagementObjectSearcher("select * from Win32_Processor"))
            using (var processors = searcher.Get())
            {
                // First throws if WMI returns no processor objects; on machines with several
                // sockets, only the first processor's name is used. The name is trimmed below so
                // that surrounding whitespace is removed.
                processorName = (string)processors.Cast<ManagementObject>().First()["Name"];
            }
            if (!string.IsNullOrWhiteSpace(processorName)) { processorName = processorName.Trim(); }

            return new HardwareConfigurationContract()
            {
                CpuCores = cpus,
                CpuName = processorName,
                TotalMemory = totalMemory
            };
        }


    }
}
