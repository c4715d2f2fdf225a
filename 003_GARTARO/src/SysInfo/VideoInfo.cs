/*
 * Collects one four-field entry per display adapter from WMI in the constructor and prints the
 * entries in GetInfo as the video section of the system report. Each field falls back to Unknown
 * on its own, so one missing property does not lose the rest of the adapter.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace SysInfo
{
    /// <summary>
    /// Display adapters from Win32_VideoController, collected in the constructor; one line group
    /// per adapter.
    /// </summary>
    public class VideoInfo
    {
        #region FIELDS (2) 

        private const string Unknown = "Unknown";
        public List<string[]> Adapters = new List<string[]>();

        #endregion FIELDS

        #region CONSTRUCTORS (1) 

        public VideoInfo()
        {
            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_VideoController"));

            foreach (ManagementObject info in objMOS.Get())
            {
                // name, memory, driver version, resolution
                string[] adapter = new string[] { Unknown, Unknown, Unknown, Unknown };
                // A null property makes ToString throw; the empty catch leaves Unknown in that
                // slot only.
                try
                {
                    adapter[0] = info["Name"].ToString();
                }
                catch
                {
                }
                try
                {
                    adapter[1] = Formaters.FormatBytes(Convert.ToDouble(info["AdapterRAM"]));
                }
                catch
                {
                }
                try
                {
                    adapter[2] = info["DriverVersion"].ToString();
                }
                catch
                {
                }
                try
                {
                    // All three values must be present, giving for example 1920 x 1080, 32 bit;
                    // any null one leaves the whole field Unknown.
                    adapter[3] = info["CurrentHorizontalResolution"].ToString() + " x " + info["CurrentVerticalResolution"].ToString()
                        + ", " + info["CurrentBitsPerPixel"].ToString() + " bit";
                }
                catch
                {
                }
                Adapters.Add(adapter);
            }

            objMOS.Dispose();
        }

        #endregion CONSTRUCTORS

        #region METHODS (1) 

        public void GetInfo(ref System.Text.StringBuilder strb)
        {
            strb.AppendLine("");
            strb.AppendLine("----- VIDEO INFORMATION -----");

            // With no adapters, only the header is written.
            foreach (string[] adapter in Adapters)
            {
                strb.AppendLine("adapter name = " + adapter[0]);
                strb.AppendLine("adapter memory = " + adapter[1]);
                strb.AppendLine("driver version = " + adapter[2]);
                strb.AppendLine("resolution = " + adapter[3]);
            }
        }

        #endregion METHODS
    }
}
