/*
 * Builds the .NET section of a system report. The constructor stores the CLR version of the
 * running process and turns each NDP version subkey into a list entry. GetInfo then appends both
 * to the shared StringBuilder. All reading happens at construction, so GetInfo only formats stored
 * values and can be called repeatedly.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SysInfo
{
    /// <summary>
    /// The running CLR and the .NET Framework versions listed under the NDP registry key,
    /// collected in the constructor. A missing key throws, so the caller writes its placeholder
    /// line.
    /// </summary>
    public class DotNetInfo
    {
        #region FIELDS (2) 

        public System.String ClrVersion;
        public List<string> InstalledVersions = new List<string>();

        #endregion FIELDS

        #region CONSTRUCTORS (1) 

        public DotNetInfo()
        {
            // Environment.Version is the runtime executing this code, not the newest framework
            // listed in the registry.
            ClrVersion = Environment.Version.ToString();

            using (RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionName in ndpKey.GetSubKeyNames())
                {
                    // Only subkeys whose names begin with a lower-case v name framework versions;
                    // the others under NDP are skipped.
                    if (!versionName.StartsWith("v"))
                    {
                        continue;
                    }

                    using (RegistryKey versionKey = ndpKey.OpenSubKey(versionName))
                    {
                        // v4 keeps its version in the Full and Client subkeys.
                        string version = Convert.ToString(versionKey.GetValue("Version", ""));
                        // When the version key has no Version value, the Full subkey is tried; if
                        // both are empty, the entry is listed by its name alone.
                        if (String.IsNullOrEmpty(version))
                        {
                            RegistryKey fullKey = versionKey.OpenSubKey("Full");
                            if (fullKey != null)
                            {
                                version = Convert.ToString(fullKey.GetValue("Version", ""));
                                fullKey.Close();
                            }
                        }
                        // Entries read like "v2.0 (2.0.1)", or just "v4" when no version value was
                        // found.
                        InstalledVersions.Add(versionName + (String.IsNullOrEmpty(version) ? "" : " (" + version + ")"));
                    }
                }
            }
        }

        #endregion CONSTRUCTORS

        #region METHODS (1) 

        public void GetInfo(ref System.Text.StringBuilder strb)
        {
            strb.AppendLine("");
            strb.AppendLine("----- DOTNET INFORMATION -----");
            strb.AppendLine("clr version = " + ClrVersion + "");
            // An empty list still writes this line, with nothing after the equals sign.
            strb.AppendLine("installed versions = " + String.Join(", ", InstalledVersions.ToArray()));
        }

        #endregion METHODS
    }
}
