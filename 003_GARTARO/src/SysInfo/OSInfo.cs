/*
 * Gathers operating system facts into public fields during construction and writes them as a
 * report section through GetInfo. Sources are mixed: Environment for version, user and machine
 * name; WMI's Win32_ComputerSystem and Win32_OperatingSystem for domain, boot state and caption;
 * the Windows NT CurrentVersion registry key for install date, product id, type and key; and
 * kernel32 for processor architecture. The constructor fills fields in a fixed order inside one
 * try with an empty catch, so the first exception leaves every later field at its default. The WMI
 * helpers share the info field, and GetOSPartOfDomain reads it without reassigning it, which ties
 * it to running after GetOSDomain.
 */
using System;
using System.Management;
using Microsoft.Win32;
using System.Security.Principal;
using System.Runtime.InteropServices;

namespace SysInfo
{
    public class OSInfo
    {
        #region CONSTS

        private const string Unknown = "Unknown";

        // Processor architecture
        internal const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        /// <summary>
        /// These values are compared against SYSTEM_INFO.wProcessorArchitecture in GetOSBitNess.
        /// </summary>
        internal const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        internal const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
        internal const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xffff;
        #endregion

        #region FIELDS

        public System.String OSDomain;
        public System.Boolean OSPartOfDomain;
        public System.DateTime OSInstallDate;
        public System.String OSBootupState;
        public System.Int32 OSMajorVersion;
        public System.Int32 OSMinorVersion;
        public System.String OSShortVersion;
        public System.String OSServicePack;
        public System.String OSBuild;
        public System.String OSVersion;
        public System.String OSFullName;
        public System.PlatformID OSPlatform;
        public System.String OSUserName;
        public System.Boolean OSUserIsAdmin;
        public System.String OSMachineName;
        public System.String OSProductID;
        public System.String OSType;
        public System.String OSProductKey;
        public System.String OSUpTime;
        /// <summary>
        /// Set last by the constructor; if construction stops earlier it stays at X86, the enum's
        /// first and default member.
        /// </summary>
        public PlatformBitness OSArchitecture;

        private ManagementObject info;

        public enum PlatformBitness
        {
            X86,
            X64,
            Unknown
        }

        #endregion

        #region METHODS

        public static PlatformBitness GetOSBitNess()
        {
            try
            {
                SYSTEM_INFO systemInfo = new SYSTEM_INFO();

                // Version 5.1 and later take GetNativeSystemInfo, which reports the OS
                // architecture even to a 32-bit process on 64-bit Windows, while GetSystemInfo
                // reports the process's own view. For example, version 6.1 takes the native call
                // and 5.0 does not.
                if (Environment.OSVersion.Version.Major > 5 || (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1))
                    GetNativeSystemInfo(ref systemInfo);
                else
                    GetSystemInfo(ref systemInfo);

                PlatformBitness osBitness = PlatformBitness.Unknown;

                // Architecture 0 maps to X86, 9 and 6 both map to X64, and any other value,
                // including 0xffff, leaves Unknown.
                switch (systemInfo.wProcessorArchitecture)
                {
                    case PROCESSOR_ARCHITECTURE_INTEL:
                        osBitness = PlatformBitness.X86;
                        break;
                    case PROCESSOR_ARCHITECTURE_AMD64:
                    case PROCESSOR_ARCHITECTURE_IA64:
                        osBitness = PlatformBitness.X64;
                        break;
                }

                return osBitness;
            }
            catch
            {
                // Any failure, such as the native call not being found, returns Unknown.
                return PlatformBitness.Unknown;
            }
        }


        [DllImport("kernel32.dll")]
        internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        [DllImport("kernel32.dll")]
        internal static extern void GetSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        // the return structure
        [StructLayout(LayoutKind.Sequential)]
        internal struct SYSTEM_INFO
        {
            /// <summary>
            /// Field order and types must match the native SYSTEM_INFO layout under sequential
            /// layout; the IntPtr and UIntPtr members make the struct size follow the process
            /// bitness.
            /// </summary>
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        };

        private System.String GetOSDomain()
        {
            System.String rtnString = "";

            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_ComputerSystem"));

            foreach (ManagementObject tmpMO in objMOS.Get())
            {
		info = tmpMO;

                try
                {
                    // Convert.ToString gives "" for a null Domain; with several objects the last
                    // one wins.
                    rtnString = Convert.ToString(info["Domain"]);
                }
                catch
                {
                    rtnString = "";
                }
            }

            if (objMOS != null)
            {
                objMOS.Dispose();
            }

            return rtnString;
        }

        private System.Boolean GetOSPartOfDomain()
        {
            System.Boolean rtnBool = false;

            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_ComputerSystem"));

            foreach (ManagementObject tmpMO in objMOS.Get())
            {
                try
                {
                    // Reads from info, which this loop never reassigns, so the value comes from
                    // the object GetOSDomain last stored there; the constructor calls GetOSDomain
                    // first. If info is null the indexer throws and the catch returns false.
                    rtnBool = Convert.ToBoolean(info["PartOfDomain"]);
                }
                catch
                {
                    rtnBool = false;
                }
            }

            if (objMOS != null)
            {
                objMOS.Dispose();
            }

            return rtnBool;
        }

        private static System.DateTime GetOSInstallDate()
        {
            RegistryKey osInfo = null;
            System.DateTime rtnDateTime;

            try
            {
                osInfo = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                
                // InstallDate is treated as seconds since 1970-01-01. A missing value converts to
                // 0 and gives that origin itself, while a key that cannot be opened throws and
                // falls back to today.
                System.Double dblValue = Convert.ToDouble(osInfo.GetValue("InstallDate"));

                System.DateTime origin;

                // The origin is parsed from text with DateTime.TryParse, and today is the fallback
                // if parsing fails; 86400 seconds gives 1970-01-02 00:00:00.
                if (DateTime.TryParse("01/01/1970 00:00:00", out origin))
                {
                    rtnDateTime = origin.AddSeconds(dblValue);
                }
                else
                {
                    rtnDateTime = DateTime.Today;
                }
            }
            catch
            {
                rtnDateTime = DateTime.Today;
            }
            finally
            {
                // The finally closes the key on both the success and the failure path.
                if (osInfo != null)
                {
                    osInfo.Close();
                }

            }

            return rtnDateTime;
        }

        private System.String GetOSBootupState()
        {
            System.String rtnString = "";

            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_ComputerSystem"));

            foreach (ManagementObject tmpMO in objMOS.Get())
            {
		info = tmpMO;

                try
                {
                    // Convert.ToString returns "" for a null BootupState, and with several objects
                    // the last one wins.
                    rtnString = Convert.ToString(info["BootupState"]);
                }
                catch
                {
                    rtnString = "";
                }
            }

            if (objMOS != null)
            {
                objMOS.Dispose();
            }

            return rtnString;
        }

        private System.String GetOSFullName()
        {
            System.String rtnString = "";

            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_OperatingSystem"));

            foreach (ManagementObject tmpMO in objMOS.Get())
            {
		info = tmpMO;

                try
                {
                    // Caption supplies the text GetInfo prints as "os name".
                    rtnString = Convert.ToString(info["Caption"]);
                }
                catch
                {
                    rtnString = "";
                }
            }

            if (objMOS != null)
            {
                objMOS.Dispose();
            }

            return rtnString;
        }

        private static System.String GetOSProductID()
        {
            RegistryKey regKey = null;

            try
            {
                regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                // A missing ProductID makes GetValue return null and ToString throw, so the catch
                // closes the key and returns "".
                System.String rtnString = regKey.GetValue("ProductID").ToString();
                regKey.Close();
                return rtnString;
            }
            catch
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
                return "";
            }
        }

        private static System.String GetOSType()
        {
            RegistryKey regKey = null;

            try
            {
                regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                // A missing CurrentType value yields "Not Found" through the default argument,
                // while a key that cannot be opened ends in the catch with "".
                System.String rtnString = regKey.GetValue("CurrentType", "Not Found").ToString();
                regKey.Close();
                return rtnString;
            }
            catch
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
                return "";
            }
        }

        private static System.String GetOSProductKey()
        {
            System.String rtnString = "";

            try
            {
                byte[] digitalProductId;
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion", false))
                {
                    // The key is opened read-only and disposed before decoding starts; a key that
                    // cannot be opened throws inside the using and ends in the catch with
                    // "Unknown".
                    digitalProductId = (byte[])regKey.GetValue("DigitalProductID");
                }

                if (digitalProductId != null)
                {
                    byte[] key = new byte[15];
                    // Works on a 15-byte slice starting at offset 52 of the stored value; a
                    // shorter value makes Array.Copy throw and returns "Unknown".
                    Array.Copy(digitalProductId, 52, key, 0, 15);

                    String keyChars = "BCDFGHJKMPQRTVWXY2346789";
                    // The 15 bytes are treated as one number with byte 14 most significant and
                    // divided by 24 once per output character, 25 times in all. Each remainder
                    // picks a character from the 24-character alphabet and is prepended, so the
                    // first remainder ends up last.
                    for (int i = 24; i >= 0; i--)
                    {
                        Int16 keyPart = 0;
                        for (int j = 14; j >= 0; j--)
                        {
                            // Multiplication binds tighter than ^, and keyPart is below 24 here,
                            // so keyPart*256 has a zero low byte; the XOR therefore acts as adding
                            // the next byte, keeping the running value under 24*256.
                            keyPart = System.Convert.ToInt16(keyPart * 256 ^ key[j]);
                            // The quotient replaces the byte, so the next outer pass divides what
                            // is left of the number.
                            key[j] = System.Convert.ToByte(keyPart / 24);
                            keyPart = System.Convert.ToInt16(keyPart % 24);
                        }
                        rtnString = keyChars.Substring(keyPart, 1) + rtnString;
                    }

                    for (int k = 4; k >= 1; k--)
                    {
                        // Inserting at 20, 15, 10 and then 5 keeps the earlier positions valid,
                        // turning 25 characters into five groups of five separated by dashes.
                        rtnString = rtnString.Insert(k * 5, "-");
                    }
                    return rtnString;
                }
                else
                {
                    return Unknown;
                }
            }
            catch
            {
                return Unknown;
            }
        }

        private static System.String GetOSUptime()
        {
            try
            {
                Int32 days;
                Int32 hours;
                Int32 minutes;
                Int32 seconds;
                Int32 ms;
                UInt32 tickCount;

                System.String strDays = "";
                System.String strHours = "";
                System.String strMinutes = "";
                System.String strSeconds = "";

                // Read unsigned: the signed count turns negative after about 25 days up.
                tickCount = unchecked((UInt32)Environment.TickCount);

                do
                {
                    // Each division leaves a remainder below its divisor, so every do-while body
                    // runs once. A tick count of 90061001 gives 1 day, 1 hour, 1 minute, 1 second
                    // and 1 ms left over.
                    days = (Int32)(tickCount / 86400000);
                    ms = (Int32)(tickCount % 86400000);
                } while (ms > 86400000);

                do
                {
                    hours = ms / 3600000;
                    ms = ms % 3600000;
                } while (ms > 3600000);

                do
                {
                    minutes = ms / 60000;
                    ms = ms % 60000;
                } while (ms > 60000);

                do
                {
                    seconds = ms / 1000;
                    ms = ms % 1000;
                } while (ms > 1000);


                if (days==0)
                {
                    strDays = "";
                }
                else
                {
                    // An unsigned millisecond count tops out near 49.7 days, so days has at most
                    // two digits; a one-digit day count gets a leading space instead of a zero.
                    if (days.ToString().Trim().Length == 1)
                    {
                        strDays = " " + days.ToString().Trim() + ":";
                    }
                    else
                    {
                        if (days.ToString().Trim().Length == 2)
                        {
                            strDays = days.ToString().Trim() + ":";
                        }
                    }
                }

                // Hours are left out only when both hours and days are zero. So 125000 ms prints
                // "02:05", while the 90061001 example prints " 1:01:01:01".
                if (hours == 0 && days == 0)
                {
                    strHours = "";
                }
                else
                {
                    if (hours.ToString().Trim().Length == 1)
                    {
                        strHours = "0" + hours.ToString().Trim() + ":";
                    }
                    else
                    {
                        if (hours.ToString().Trim().Length == 2)
                        {
                            strHours = hours.ToString().Trim() + ":";
                        }
                    }
                }

                // Minutes and seconds are always present and padded to two digits.
                if (minutes == 0)
                {
                    strMinutes = "00:";
                }
                else
                {
                    if (minutes.ToString().Trim().Length == 1)
                    {
                        strMinutes = "0" + minutes.ToString().Trim() + ":";
                    }
                    else
                    {
                        if (minutes.ToString().Trim().Length == 2)
                        {
                            strMinutes = minutes.ToString().Trim() + ":";
                        }
                    }
                }

                if (seconds == 0)
                {
                    strSeconds = "00";
                }
                else
                {
                    if (seconds.ToString().Trim().Length == 1)
                    {
                        strSeconds = "0" + seconds.ToString().Trim();
                    }
                    else
                    {
                        if (seconds.ToString().Trim().Length == 2)
                        {
                            strSeconds = seconds.ToString().Trim();
                        }
                    }

                }

                return (strDays + strHours + strMinutes + strSeconds);
            }
            catch
            {
                return "";
            }
        }

        public void GetInfo(ref System.Text.StringBuilder strb)
        {
            strb.AppendLine("");
            strb.AppendLine("----- OPERATING SYSTEM INFORMATION -----");

            // Append, not AppendLine, keeps a service pack on the same line, as in "os name =
            // <caption>, Service Pack 1"; otherwise the empty AppendLine below ends the line.
            strb.Append("os name = " + OSFullName + "");

            if (!String.IsNullOrEmpty(OSServicePack))
            {
                strb.AppendLine(", " + OSServicePack);
            }
            else
            {
                strb.AppendLine("");
            }

            strb.AppendLine("version = " + OSVersion + "");
            strb.AppendLine("platform = " + OSPlatform.ToString() + ", " + OSType + "");
            strb.AppendLine("OS architecture = " + OSArchitecture.ToString());
            // This is the running process's pointer size, 4 or 8, which differs from
            // OSArchitecture when a 32-bit process runs on 64-bit Windows.
            strb.AppendLine("pointer size = " + IntPtr.Size.ToString());
            strb.AppendLine("machine name = " + OSMachineName + "");
            strb.AppendLine("domain = " + OSDomain + " (member of domain = " + Formaters.BoolToYesNo(OSPartOfDomain) + ")");
            strb.AppendLine("bootup state = " + OSBootupState + "");
            // When the registry read failed, this shows today's date at midnight.
            strb.AppendLine("install date = " + OSInstallDate.ToString("yyyy-MM-dd HH:mm:ss"));
            strb.AppendLine("uptime = " + OSUpTime);
            strb.AppendLine("user name = " + OSUserName + " (admin = " + Formaters.BoolToYesNo(OSUserIsAdmin) + ")");
        }
        #endregion

        public OSInfo()
        {
            // All assignments share one try with an empty catch, so an exception stops the
            // sequence and later fields keep their defaults (null strings, false,
            // DateTime.MinValue).
            try
            {
                // fill properties
                this.OSDomain = GetOSDomain();
                // Must stay after GetOSDomain, because GetOSPartOfDomain reads the info field that
                // GetOSDomain leaves set.
                this.OSPartOfDomain = GetOSPartOfDomain();
                this.OSInstallDate = GetOSInstallDate();
                this.OSBootupState = GetOSBootupState();
                this.OSMajorVersion = Environment.OSVersion.Version.Major;
                this.OSMinorVersion = Environment.OSVersion.Version.Minor;
                this.OSShortVersion = Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString();
                this.OSServicePack = Environment.OSVersion.ServicePack.ToString();
                this.OSBuild = Environment.OSVersion.Version.Build.ToString();
                this.OSVersion = Environment.OSVersion.Version.ToString();
                this.OSFullName = GetOSFullName();
                this.OSPlatform = Environment.OSVersion.Platform;
                this.OSUserName = Environment.UserName;
                this.OSUserIsAdmin = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);
                this.OSMachineName = Environment.MachineName;
                this.OSProductID = OSInfo.GetOSProductID();
                this.OSType = OSInfo.GetOSType();
                this.OSProductKey = OSInfo.GetOSProductKey();
                this.OSUpTime = OSInfo.GetOSUptime();
                this.OSArchitecture = OSInfo.GetOSBitNess();    
            }
            catch
            {
            }
         }
    }
}
