/*
 * Collects processor and mainboard details from WMI's Win32_Processor and Win32_BaseBoard classes,
 * plus Environment.ProcessorCount, all during construction, and formats them into a report section
 * through GetInfo. Each query method runs its own searcher, loops over every returned object and
 * overwrites its result on each pass. On a machine with several processor or board entries, the
 * last object enumerated therefore wins. The private info field is a scratch slot that every query
 * method reassigns. Failed property reads fall back to "Unknown", "N/A" or 0, depending on the
 * method.
 */
using System;
using System.Management;

namespace SysInfo
{
    public class CpuMainboardInfo
    {
        #region FIELDS (16) 

        private const string Unknown = "Unknown";
        private ManagementObject info;
        public System.String CpuAddressWidth;
        public System.String CpuDescription;
        public System.String CpuFsbSpeed;
        public System.String CpuL2CacheSize;
        public System.String CpuL2CacheSpeed;
        public System.String CpuManufacturer;
        public System.String CpuName;
        public System.String CpuSocket;
        public System.String CpuSpeed;
        public System.String CpuProcessorId;
        public System.Int32 CpuNumberOfProcessors;
        public System.Int32 CpuNumberOfCores;
        public System.Int32 CpuNumberOfLogicalProcessors;
        public System.String MainBoardManufacturer;
        public System.String MainboardModel;

        #endregion FIELDS

        #region CONSTRUCTORS (1) 

        public CpuMainboardInfo()
        {
            // GetCpuInfo fills the ten processor string fields first; each later call runs its own
            // query and sets one field, with no dependency between them.
            GetCpuInfo();

            MainBoardManufacturer = GetMainBoardManufacturer();
            MainboardModel = GetMainBoardModel();

            CpuNumberOfProcessors = GetCpuNumberOfProcessors();
            CpuNumberOfCores = GetCpuNumberOfCores();
            CpuNumberOfLogicalProcessors = GetCpuNumberOfLogicalProcessors();
        }

        private void GetCpuInfo()
        {
            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_Processor"));

            foreach (ManagementObject tmpMO in objMOS.Get())
            {
                info = tmpMO;
                //Address width
                try
                {
                    // A null property makes ToString throw, which the catch turns into "Unknown";
                    // a value of 64 gives "64 bit".
                    CpuAddressWidth = info["AddressWidth"].ToString() + " bit";
                }
                catch
                {
                    CpuAddressWidth = Unknown;
                }

                //Description
                try
                {
                    CpuDescription = info["Description"].ToString();
                }
                catch
                {
                    CpuDescription = Unknown;
                }

                //FSB speed
                try
                {
                    // ExtClock is appended as-is with a MHz suffix and does not go through
                    // FormatHertz, so 100 gives "100 MHz".
                    CpuFsbSpeed = info["ExtClock"].ToString() + " MHz";
                }
                catch
                {
                    CpuFsbSpeed = Unknown;
                }

                //L2 cache size
                try
                {
                    if (Convert.ToDouble(info["L2CacheSize"]) == 0)
                    {
                        CpuL2CacheSize = Unknown;
                    }
                    else
                    {
                        // The value is treated as kilobytes and scaled to bytes for FormatBytes:
                        // 512 becomes 524288 and prints "512 KB", while 6144 becomes 6291456 and
                        // prints "6 MB".
                        CpuL2CacheSize = Formaters.FormatBytes(Convert.ToDouble(info["L2CacheSize"]) * 1024);
                    }
                }
                catch
                {
                    CpuL2CacheSize = Unknown;
                }

                //L2 cache speed
                try
                {
                    if (Convert.ToDouble(info["L2CacheSpeed"]) == 0)
                    {
                        CpuL2CacheSpeed = Unknown;
                    }
                    else
                    {
                        // The value is treated as MHz and scaled to hertz, so 2400 becomes 2.4e9
                        // and FormatHertz prints "2.40 GHz".
                        CpuL2CacheSpeed = Formaters.FormatHertz(Convert.ToDouble(info["L2CacheSpeed"]) * 1000 * 1000);
                    }
                }
                catch
                {
                    CpuL2CacheSpeed = Unknown;
                }


                //Manufacturer
                try
                {
                    CpuManufacturer = info["Manufacturer"].ToString().Trim();
                }
                catch
                {
                    CpuManufacturer = Unknown;
                }


                //Name
                try
                {
                    CpuName = info["Name"].ToString().Trim();
                }
                catch
                {
                    CpuName = Unknown;
                }

                //Socket designation

                try
                {
                    CpuSocket = info["SocketDesignation"].ToString().Trim();
                }
                catch
                {
                    CpuSocket = Unknown;
                }

                //SPEED

                try
                {
                    // There is no zero check here, unlike the cache fields. A null
                    // CurrentClockSpeed converts to 0 and prints "0 Hz" rather than "Unknown",
                    // while 3000 gives "3.00 GHz".
                    CpuSpeed = Formaters.FormatHertz(Convert.ToDouble(info["CurrentClockSpeed"]) * 1000 * 1000);
                }
                catch
                {
                    CpuSpeed = Unknown;
                }

                // Processor id

                try
                {
                    CpuProcessorId = info["ProcessorID"].ToString().Trim();
                }
                catch
                {
                    CpuProcessorId = Unknown;
                }

            }

            if (objMOS != null)
            {
                objMOS.Dispose();
            }
        }

        #endregion CONSTRUCTORS

        #region METHODS (2) 

        // Private Methods (1) 

        private System.Collections.ObjectModel.Collection<Int32> GetCpuLoadPercentage()
        {
            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_Processor"));
            System.Collections.ObjectModel.Collection<Int32> coll = new System.Collections.ObjectModel.Collection<Int32>();

            foreach (ManagementObject tmpMO in objMOS.Get())
            {
                info = tmpMO;
                try
                {
                    coll.Add(Convert.ToInt32(info["LoadPercentage"]));
                }
                catch
                {
                    coll.Add(0);
                }
            }

            if (objMOS != null)
            {
                objMOS.Dispose();
            }
            return coll;
        }

        private static System.Int32 GetCpuNumberOfProcessors()
        {
            // Environment.ProcessorCount counts the logical processors visible to the process, so
            // it can differ from the WMI core count read below.
            return Convert.ToInt32(System.Environment.ProcessorCount);

        }

        private Int32 GetCpuNumberOfCores()
        {
            int rtnCores = 0;

            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_Processor"));

            foreach (ManagementObject tmpMO in objMOS.Get())
            {
                info = tmpMO;
                //number of cpu cores
                try
                {
                    // Each pass replaces rtnCores, so with two processor objects the result is the
                    // second one's core count, not the sum; a null property converts to 0.
                    rtnCores = Convert.ToInt32(info["NumberOfCores"]);
                }
                catch
                {
                    rtnCores = 0;
                }
            }

            if (objMOS != null)
            {
                objMOS.Dispose();
            }
            return rtnCores;
        }

        private Int32 GetCpuNumberOfLogicalProcessors()
        {
            int rtnCores = 0;

            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_Processor"));

            foreach (ManagementObject tmpMO in objMOS.Get())
            {
                info = tmpMO;
                //number of logical processors

                try
                {
                    // Same last-object-wins rule as GetCpuNumberOfCores, applied to
                    // NumberOfLogicalProcessors.
                    rtnCores = Convert.ToInt32(info["NumberOfLogicalProcessors"]);
                }
                catch
                {
                    rtnCores = 0;
                }
            }

            if (objMOS != null)
            {
                objMOS.Dispose();
            }
            return rtnCores;
        }


        private System.String GetMainBoardManufacturer()
        {
            // Stays "" when the query returns no objects, while a null Manufacturer makes ToString
            // throw and yields "N/A" instead.
            String rtnString = "";

            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_BaseBoard"));

            foreach (ManagementObject tmpMO in objMOS.Get())
            {
                info = tmpMO;

                try
                {
                    rtnString = info["Manufacturer"].ToString();
                }
                catch
                {
                    rtnString = "N/A";
                }
            }

            if (objMOS != null)
            {
                objMOS.Dispose();
            }

            return rtnString;
        }

        private System.String GetMainBoardModel()
        {
            String rtnString = "";

            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_BaseBoard"));

            foreach (ManagementObject tmpMO in objMOS.Get())
            {
                info = tmpMO;

                try
                {
                    // The Product property is used as the model; the same "" and "N/A" rules as
                    // GetMainBoardManufacturer apply.
                    rtnString = info["Product"].ToString();
                }
                catch
                {
                    rtnString = "N/A";
                }
            }

            if (objMOS != null)
            {
                objMOS.Dispose();
            }

            return rtnString;
        }

        // Public Methods (1) 

        public void GetInfo(ref System.Text.StringBuilder strb)
        {
            strb.AppendLine("");
            strb.AppendLine("----- CPU INFORMATION -----");

            strb.AppendLine("cpu manufacturer = " + CpuManufacturer + "");
            strb.AppendLine("cpu description = " + CpuDescription + "");
            strb.AppendLine("cpu name = " + CpuName + "");
            strb.AppendLine("cpu socket = " + CpuSocket + "");
            strb.AppendLine("cpu speed = " + CpuSpeed + "");
            // Only the Environment-based processor count is written; the WMI core and
            // logical-processor counts and the processor id do not appear in the report.
            strb.AppendLine("number of processors = " + CpuNumberOfProcessors.ToString());
            strb.AppendLine("cpu address width = " + CpuAddressWidth + "");
            strb.AppendLine("cpu fsb speed = " + CpuFsbSpeed + "");
            strb.AppendLine("cpu L2 cache size = " + CpuL2CacheSize + "");
            strb.AppendLine("cpu L2 cache speed = " + CpuL2CacheSpeed + "");
            strb.AppendLine("mainboard manufacturer = " + MainBoardManufacturer + "");
            strb.AppendLine("mainboard model = " + MainboardModel + "");
        }
        #endregion METHODS
    }
}
