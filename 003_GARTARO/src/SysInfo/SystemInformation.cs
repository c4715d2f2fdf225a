/*
 * Builds one plain-text system report by constructing each information class in turn and appending
 * its section to a shared StringBuilder. It runs either synchronously through GetSysInfo or on a
 * background thread that passes the text to the OnInfo event. Every section has its own try, so a
 * failure adds a "NO ... INFORMATION AVAILABLE" line and the remaining sections still run. SysInfo
 * fixes the section order: OS, memory, CPU and mainboard, video, .NET, BIOS, processes.
 */
using System.Management;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using GARTARO.FirmwareUpdater;
using GARTARO.FirmwareUpdater.Utilities;


namespace SysInfo
{
    internal class SystemInformation
    {
        public event OnInfoEvent OnInfo;

        private Thread infoThread;
        /// <summary>
        /// Replaced at the start of each SysInfo run; if a synchronous call and a background run
        /// overlap, both write to whichever builder was assigned last.
        /// </summary>
        private StringBuilder infoString;

        public string GetSysInfo()
        {
            SysInfo();
            return infoString.ToString();
        }

        public void GetSysInfoNonBlocking()
        {
            // The thread starts right away and the result arrives only through OnInfo, so
            // subscribe before calling this.
            infoThread = ThreadManager.CreateThread(CollectSysInfo, "GetSysInfo");
            infoThread.Start();
        }

        private void CollectSysInfo()
        {
            SysInfo();
            OnInfoReady();
        }

        private void OnInfoReady()
        {
            // With no subscriber the finished text is dropped.
            if (OnInfo != null)
            {
                // Raised on whatever thread runs CollectSysInfo, so handlers that touch the UI
                // must marshal back themselves.
                OnInfo(infoString.ToString());
            }
        }

        private void SysInfo()
        {
            // The starting capacity of 10000 characters only avoids early growth; the builder
            // expands beyond it as needed.
            infoString = new StringBuilder(10000);

            try
            {
                OSInfo osInfo = new OSInfo();
                osInfo.GetInfo(ref infoString);
            }
            catch
            {
                infoString.AppendLine("NO OS INFORMATION AVAILABLE");
            }

            try
            {
                MemoryInfo.GetInfo(ref infoString);
            }
            catch
            {
                infoString.AppendLine("NO MEMORY INFORMATION AVAILABLE");
            }

            try
            {
                CpuMainboardInfo cpuInfo = new CpuMainboardInfo();
                cpuInfo.GetInfo(ref infoString);
            }
            catch
            {
                infoString.AppendLine("NO CPU INFORMATION AVAILABLE");
            }

            try
            {
                VideoInfo videoInfo = new VideoInfo();
                videoInfo.GetInfo(ref infoString);
            }
            catch
            {
                infoString.AppendLine("NO VIDEO INFORMATION AVAILABLE");
            }

            try
            {
                DotNetInfo dotNetInfo = new DotNetInfo();
                dotNetInfo.GetInfo(ref infoString);
            }
            catch
            {
                infoString.AppendLine("NO DOTNET INFORMATION AVAILABLE");
            }

            try
            {
                BiosInfo biosInfo = new BiosInfo();
                biosInfo.GetInfo(ref infoString);
            }
            catch
            {
                infoString.AppendLine("NO BIOS INFORMATION AVAILABLE");
            }

            try
            {
                ProcessInfo processInfo = new ProcessInfo();
                processInfo.GetInfo(ref infoString);
            }
            catch
            {
                infoString.AppendLine("NO PROCESS INFORMATION AVAILABLE");
            }
        }
    }  
}
