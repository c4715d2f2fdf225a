/*
 * Appends the memory section of the system report: one WMI query for the operating system fills
 * four totals, which are scaled to bytes and formatted into four lines.
 */
using System;
using System.Management;

namespace SysInfo
{
    /// <summary>
    /// Physical and virtual memory from Win32_OperatingSystem, read at each GetInfo call. Values
    /// are reported in kilobytes by WMI.
    /// </summary>
    public static class MemoryInfo
    {
        #region METHODS (1) 

        public static void GetInfo(ref System.Text.StringBuilder strb)
        {
            // The totals stay 0 if the query returns no instance.
            double totalPhysical = 0;
            double freePhysical = 0;
            double totalVirtual = 0;
            double freeVirtual = 0;

            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_OperatingSystem"));
            try
            {
                // If several instances come back, the last one's values are kept.
                foreach (ManagementObject info in objMOS.Get())
                {
                    // WMI gives kilobytes, so 8388608 becomes 8589934592 bytes before formatting.
                    totalPhysical = Convert.ToDouble(info["TotalVisibleMemorySize"]) * 1024;
                    freePhysical = Convert.ToDouble(info["FreePhysicalMemory"]) * 1024;
                    totalVirtual = Convert.ToDouble(info["TotalVirtualMemorySize"]) * 1024;
                    freeVirtual = Convert.ToDouble(info["FreeVirtualMemory"]) * 1024;
                }
            }
            finally
            {
                // The searcher is released even when a property read throws; the exception then
                // reaches the caller before any line is appended.
                objMOS.Dispose();
            }

            strb.AppendLine("");
            strb.AppendLine("----- MEMORY INFORMATION -----");
            strb.AppendLine("total physical memory = " + Formaters.FormatBytes(totalPhysical));
            strb.AppendLine("free physical memory = " + Formaters.FormatBytes(freePhysical));
            strb.AppendLine("total virtual memory = " + Formaters.FormatBytes(totalVirtual));
            strb.AppendLine("free virtual memory = " + Formaters.FormatBytes(freeVirtual));
        }

        #endregion METHODS
    }
}
