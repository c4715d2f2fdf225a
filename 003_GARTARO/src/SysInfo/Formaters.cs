/*
 * Static helpers that turn a boolean, a byte count or a frequency into short display text for the
 * report sections built by OSInfo and CpuMainboardInfo.
 */
using System.Windows;

namespace SysInfo
{
    class Formaters
    {
        #region METHODS

        public static string BoolToYesNo(bool value)
        {
            // OSInfo.GetInfo uses this for the domain-member and administrator flags.
            if (value == true)
            {
                return "yes";
            }
            else
            {
                return "no";
            }
        }

        public static string FormatBytes(double bytes)
        {
            double num = 0;
            // Thresholds are powers of 1024. Gigabytes keep two decimals while smaller units are
            // rounded to whole numbers by N0, so 1572864 bytes (1.5 MB) prints "2 MB". The N
            // formats use the current culture's separators.
            if (bytes >= 1024 * 1024 * 1024) //GB
            {
                num = bytes / 1024 / 1024 / 1024;
                return string.Format("{0:N2}", num) + " GB";
            }
            else if (bytes >= 1048576 & bytes <= (1024 * 1024 * 1024 - 1)) //MB 
            {
                num = bytes / 1024 / 1024;
                return string.Format("{0:N0}", num) + " MB";
            }
            else if (bytes >= 1024 & bytes <= (1024 * 1024 - 1)) //KB 
            {
                num = bytes / 1024;
                return string.Format("{0:N0}", num) + " KB";
            }
            else if (bytes >= 0 & bytes <= 1023) //bytes 
            {
                num = bytes;
                return string.Format("{0:N0}", num) + " bytes";
            }
            else
            {
                // Negative input reaches this branch and returns an empty string.
                return string.Empty;
            }
        }

        /// <summary>
        /// The thresholds are decimal. For example, 2.4e9 gives "2.40 GHz" and 8e8 gives "800.00
        /// MHz". Negative input gives an empty string.
        /// </summary>
        public static string FormatHertz(double hertz)
        {
            double num = 0;
            if (hertz >= 1000000000) //GHz
            {
                num = hertz / 1000000000;
                return string.Format("{0:N2}", num) + " GHz";
            }
            else if (hertz >= 1000000 & hertz <= (1000 * 1000 * 1000 - 1)) //MHz 
            {
                num = hertz / 1000000;
                return string.Format("{0:N2}", num) + " MHz";
            }
            else if (hertz >= 1000 & hertz <= (1000 * 1000 - 1)) //KHz 
            {
                num = hertz / 1000;
                return string.Format("{0:N2}", num) + " KHz";
            }
            else if (hertz >= 0 & hertz <= 999) //Hz 
            {
                num = hertz;
                return string.Format("{0:N0}", num) + " Hz";
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
