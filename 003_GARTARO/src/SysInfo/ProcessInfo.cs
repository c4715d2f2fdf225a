/*
 * Takes a snapshot of the current process when constructed and prints it later as the process
 * section of the system report. The memory and thread figures are those at construction time, not
 * at GetInfo time.
 */
using System;
using System.Diagnostics;

namespace SysInfo
{
    /// <summary>
    /// The current process, collected in the constructor.
    /// </summary>
    public class ProcessInfo
    {
        #region FIELDS (7) 

        public System.String ProcessName;
        public System.Int32 ProcessId;
        public System.DateTime ProcessStartTime;
        public System.Int64 ProcessWorkingSet;
        public System.Int64 ProcessPrivateMemory;
        public System.Int32 ProcessThreadCount;
        public System.String ProcessCommandLine;

        #endregion FIELDS

        #region CONSTRUCTORS (1) 

        public ProcessInfo()
        {
            // The Process object is disposed once its values are copied into fields; only plain
            // values outlive it.
            using (Process process = Process.GetCurrentProcess())
            {
                ProcessName = process.ProcessName;
                ProcessId = process.Id;
                ProcessStartTime = process.StartTime;
                ProcessWorkingSet = process.WorkingSet64;
                ProcessPrivateMemory = process.PrivateMemorySize64;
                // Threads.Count is the number of operating-system threads of the process at this
                // moment.
                ProcessThreadCount = process.Threads.Count;
            }
            ProcessCommandLine = Environment.CommandLine;
        }

        #endregion CONSTRUCTORS

        #region METHODS (1) 

        public void GetInfo(ref System.Text.StringBuilder strb)
        {
            strb.AppendLine("");
            strb.AppendLine("----- PROCESS INFORMATION -----");
            strb.AppendLine("process name = " + ProcessName + " (id = " + ProcessId.ToString() + ")");
            strb.AppendLine("command line = " + ProcessCommandLine + "");
            // Sortable year-month-day with 24-hour time, in the local time that Process.StartTime
            // returns.
            strb.AppendLine("start time = " + ProcessStartTime.ToString("yyyy-MM-dd HH:mm:ss"));
            strb.AppendLine("working set = " + Formaters.FormatBytes(ProcessWorkingSet));
            strb.AppendLine("private memory = " + Formaters.FormatBytes(ProcessPrivateMemory));
            strb.AppendLine("threads = " + ProcessThreadCount.ToString());
            // IntPtr.Size is 8 only in a 64-bit process, so a 32-bit process on 64-bit Windows
            // gives false here.
            strb.AppendLine("64-bit process = " + Formaters.BoolToYesNo(IntPtr.Size == 8));
        }

        #endregion METHODS
    }
}
