/*
 * Reads BIOS details from WMI's Win32_BIOS class in the constructor, keeps them in public fields,
 * and writes a short text block for the system report through GetInfo. Each property read has its
 * own try, so one missing value falls back to "Unknown" without losing the others. Identity fields
 * and the feature list come only from an object whose PrimaryBIOS is true. The SMBIOS fields are
 * read from every object, so with several objects the last one enumerated decides them.
 * ReturnBiosFeature turns each numeric characteristic code into a description.
 */
using System;
using System.Collections.ObjectModel;
using System.Management;

namespace SysInfo
{
    public class BiosInfo
    {
        #region FIELDS (7) 

        private const string Unknown = "Unknown";
        /// <summary>
        /// Scratch reference to the WMI object being read; it is reassigned on each loop pass and
        /// only used inside the constructor.
        /// </summary>
        private ManagementObject info;
        /// <summary>
        /// Filled only from the primary BIOS with one description per recognised characteristic
        /// code, or ends with a single empty entry if reading the codes failed partway.
        /// </summary>
        public System.Collections.ObjectModel.Collection<System.String> BiosFeatures = new System.Collections.ObjectModel.Collection<System.String>();
        public System.String BiosManufacturer;
        public System.String BiosName;
        public System.String BiosReleaseDate;
        public System.Boolean BiosSmBiosPresent;
        public System.String BiosSmBiosVersion;
        public System.String BiosVersion;

        #endregion FIELDS

        #region CONSTRUCTORS (1) 

        public BiosInfo()
        {
            // A bare class name passed to SelectQuery selects all properties of every Win32_BIOS
            // instance.
            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(new SelectQuery("Win32_BIOS"));

            foreach (ManagementObject tmpMO in objMOS.Get())
            {
                info = tmpMO;

                try
                {
                    //primary bios
                    if (Convert.ToBoolean(info["PrimaryBIOS"]))
                    {
                        try
                        {
                            BiosManufacturer = Convert.ToString(info["Manufacturer"]);
                        }
                        catch
                        {
                            BiosManufacturer = Unknown;
                        }

                        try
                        {
                            BiosName = Convert.ToString(info["Name"]);
                        }
                        catch
                        {
                            BiosName = Unknown;
                        }

                        try
                        {
                            BiosVersion = Convert.ToString(info["Version"]);
                        }
                        catch
                        {
                            BiosVersion = Unknown;
                        }

                        try
                        {
                            // Takes the first eight characters of the WMI datetime text and adds
                            // dashes: "20190315000000.000000+000" becomes "20190315", then
                            // "2019-0315", then "2019-03-15". A null property converts to "" and a
                            // short value makes Substring throw, so either case ends as "Unknown".
                            BiosReleaseDate = Convert.ToString(info["ReleaseDate"]).Substring(0, 8).Insert(4, "-").Insert(7, "-");
                        }
                        catch
                        {
                            BiosReleaseDate = Unknown;
                        }

                        try
                        {
                            // A null property passes the cast but makes features.Length throw, and
                            // a value of another type makes the cast throw; both land in the catch
                            // below.
                            Int16[] features = (Int16[])info["BiosCharacteristics"];

                            for (int i = 0; i <= features.Length - 1; i++)
                            {
                                // Codes that map to an empty string are skipped, so the list holds
                                // only readable descriptions; the lookup runs twice per code, once
                                // to test and once to add.
                                if (!string.IsNullOrEmpty(ReturnBiosFeature(features[i])))
                                {
                                    BiosFeatures.Add(ReturnBiosFeature(features[i]));
                                }
                            }
                        }
                        catch
                        {
                            // Entries added before the failure stay in the list, followed by this
                            // one empty string.
                            BiosFeatures.Add("");
                        }
                    }


                    //smbios
                    try
                    {
                        // This block sits outside the PrimaryBIOS check, so every Win32_BIOS
                        // object overwrites these two fields.
                        BiosSmBiosPresent = Convert.ToBoolean(info["SMBIOSPresent"]);

                        if (BiosSmBiosPresent)
                        {
                            // Joins the two version parts with a dot, so major 2 and minor 7 give
                            // "2.7".
                            BiosSmBiosVersion = Convert.ToString(info["SMBIOSMajorVersion"]) + "." + Convert.ToString(info["SMBIOSMinorVersion"]);
                        }
                        else
                        {
                            BiosSmBiosVersion = "";
                        }
                    }
                    catch
                    {
                        BiosSmBiosPresent = false;
                        BiosSmBiosVersion = "";
                    }
                }
                catch
                {
                    //load default values
                    BiosManufacturer = "";
                    // These empty strings, unlike the "Unknown" set by the inner catches, are used
                    // when a read outside those inner blocks throws, such as the PrimaryBIOS
                    // conversion; BiosVersion is not reset here.
                    BiosName = "";
                    BiosReleaseDate = "";
                    BiosSmBiosPresent = false;
                    BiosSmBiosVersion = "";
                }
            }

            if (objMOS != null)
            {
                // The searcher is disposed only after enumeration ends; the fields keep the
                // strings already copied out of the WMI objects.
                objMOS.Dispose();
            }
        }

        #endregion CONSTRUCTORS

        #region METHODS (2) 

        // Private Methods (1) 

        private static System.String ReturnBiosFeature(Int16 shtFeature)
        {
            String rtnString = String.Empty;

            // Codes 40–47 and 48–63 are handled as ranges before the switch, so 45 returns the
            // BIOS-vendor text and 50 the system-vendor text; the switch then covers 0–39 one by
            // one. The & on two bools evaluates both sides but gives the same result as &&.
            if (shtFeature > 39 & shtFeature < 48)
            {
                return "Reserved for BIOS vendor";
            }
            else if (shtFeature > 47 & shtFeature < 64)
            {
                return "Reserved for system vendor";
            }

            switch (shtFeature)
            {
                case 0:
                    rtnString = "Reserved";
                    break;
                case 1:
                    rtnString = "Reserved";
                    break;
                case 2:
                    rtnString = "Unknown";
                    break;
                case 3:
                    rtnString = "BIOS Characteristics Not Supported ";
                    break;
                case 4:
                    rtnString = "ISA is supported";
                    break;
                case 5:
                    rtnString = "MCA is supported";
                    break;
                case 6:
                    rtnString = "EISA is supported";
                    break;
                case 7:
                    rtnString = "PCI is supported";
                    break;
                case 8:
                    rtnString = "PC Card(PCMCIA) Is supported";
                    break;
                case 9:
                    rtnString = "Plug and Play is supported";
                    break;
                case 10:
                    rtnString = "APM is supported";
                    break;
                case 11:
                    rtnString = "BIOS is Upgradable (Flash)";
                    break;
                case 12:
                    rtnString = "BIOS shadowing Is allowed";
                    break;
                case 13:
                    rtnString = "VL-VESA Is supported";
                    break;
                case 14:
                    rtnString = "ESCD support Is available";
                    break;
                case 15:
                    rtnString = "Boot from CD is supported";
                    break;
                case 16:
                    rtnString = "Selectable Boot Is supported";
                    break;
                case 17:
                    rtnString = "BIOS ROM Is socketed";
                    break;
                case 18:
                    rtnString = "Boot From PC Card (PCMCIA) is supported";
                    break;
                case 19:
                    rtnString = "EDD (Enhanced Disk Drive) Specification is supported";
                    break;
                case 20:
                    rtnString = "Int 13h - Japanese Floppy for NEC 9800 1.2mb (3.5, 1k Bytes/Sector, 360 RPM) is supported";
                    break;
                case 21:
                    rtnString = "Int 13h - Japanese Floppy for Toshiba 1.2mb (3.5, 360 RPM) is supported";
                    break;
                case 22:
                    rtnString = "Int 13h - 5.25 / 360 KB Floppy Services are supported";
                    break;
                case 23:
                    rtnString = "Int 13h - 5.25 /1.2MB Floppy Services are supported";
                    break;
                case 24:
                    rtnString = "Int 13h - 3.5 / 720 KB Floppy Services are supported";
                    break;
                case 25:
                    rtnString = "Int 13h - 3.5 / 2.88 MB Floppy Services are supported";
                    break;
                case 26:
                    rtnString = "Int 5h, Print Screen Service is supported";
                    break;
                case 27:
                    rtnString = "Int 9h, 8042 Keyboard services are supported";
                    break;
                case 28:
                    rtnString = "Int 14h, Serial Services are supported";
                    break;
                case 29:
                    rtnString = "Int 17h, printer services are supported";
                    break;
                case 30:
                    rtnString = "Int 10h, CGA/Mono Video Services are supported";
                    break;
                case 31:
                    rtnString = "NEC PC - 98";
                    break;
                case 32:
                    rtnString = "ACPI supported";
                    break;
                case 33:
                    rtnString = "USB Legacy Is supported";
                    break;
                case 34:
                    rtnString = "AGP is supported";
                    break;
                case 35:
                    rtnString = "I2O boot Is supported";
                    break;
                case 36:
                    rtnString = "LS-120 boot is supported";
                    break;
                case 37:
                    rtnString = "ATAPI ZIP Drive boot is supported";
                    break;
                case 38:
                    rtnString = "1394 boot is supported";
                    break;
                case 39:
                    rtnString = "Smart Battery supported";
                    break;
                // Negative codes and codes above 63 reach this branch and return an empty string,
                // which the constructor treats as a code to skip.
                default:
                    rtnString = String.Empty;
                    break;
            }
            return rtnString;
        }

        // Public Methods (1) 

        public void GetInfo(ref System.Text.StringBuilder strb)
        {
            // The blank line and header separate this section in the combined report. Only four
            // values follow: the feature list and SMBIOS fields are not written, and a null field
            // prints as empty text after the "=".
            strb.AppendLine("");
            strb.AppendLine("----- BIOS INFORMATION -----");
            strb.AppendLine("manufacturer = " + BiosManufacturer + "");
            strb.AppendLine("name = " + BiosName + "");
            strb.AppendLine("version = " + BiosVersion + "");
            strb.AppendLine("release date = " + BiosReleaseDate + "");
        }

        #endregion METHODS
    }
}
