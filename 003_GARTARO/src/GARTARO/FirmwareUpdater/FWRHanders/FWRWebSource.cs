using System;
using System.IO;
using GARTARO.FirmwareUpdater.Properties;
using GARTARO.FirmwareUpdater.Utilities;
using System.Collections.Generic;
using GARTARO.FirmwareUpdater.Interfaces;
using System.Xml;
using System.Net;

namespace GARTARO.FirmwareUpdater.FWRHanders
{
    internal class FWRWebSource : IFirmwareSource, IEquatable<IFirmwareSource>
    {
        IFirmwareLibrary m_parentLibrary;
        string m_serverAdress;
        string m_name;
        string m_updateListFile;
        List<FWRFirmwareSet> m_firmwares;
        int m_compatibleVersion;
        DateTime m_lastListUpdate;

        public bool IsNewerUnsupportedVersionAvailableOnline { get; private set; }

        #region Constructor/Initialization
        /// <summary>
        /// The name is the address as given, so it lacks the slash appended by the other
        /// constructor.
        /// </summary>
        public FWRWebSource(IFirmwareLibrary parent, string adress, int maxCompatibleVersion)
            : this(parent, adress, adress, maxCompatibleVersion)
        {

        }
        public FWRWebSource(IFirmwareLibrary parent, string adress, string name, int maxCompatibleVersion)
        {
            // Also, a null adress throws at EndsWith below.
            if (parent == null)
            {
                throw new NullReferenceException("Cannot initialize Firmware Source without parent library");
            }

            // Ensures that appending a file name yields a path beneath the address rather than one
            // joined onto its last segment.
            if (!adress.EndsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                adress += "/";
            }

            m_serverAdress = adress;
            m_name = name;

            m_parentLibrary = parent;

            m_firmwares = new List<FWRFirmwareSet>();
            m_compatibleVersion = 0;

            // m_serverAdress and m_name are assigned before this call, so the parent library can
            // already use Path and Name to locate this source's cache folder.
            m_updateListFile = System.IO.Path.Combine(m_parentLibrary.GetCacheFolder(this), Resources.UPDATE_LIST_FILE_NAME);
            int UpdateListVersion;

            // Updatelist is critical, it needs to be downloaded for this source to be usefull
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The download goes to a sibling "latest" file, so the cached list stays
                    // untouched until the new one has been validated and accepted.
                    client.DownloadFile(m_serverAdress + Resources.UPDATE_LIST_FILE_NAME, m_updateListFile + "latest");
                }
            }
            catch (Exception e)
            {
                Program.Log.LogLine("Failed downloading latest version of update list from " + m_serverAdress,
                    LogMsgType.LogMsgWarning);
                Program.Log.LogLine(e);

                // Without a cached update list there is nothing to fall back on
                if (!File.Exists(m_updateListFile))
                {
                    // Rethrows only when no cached list exists. Otherwise construction continues
                    // with the cached copy.
                    throw;
                }
            }

            // A download that fails validation is neither moved nor deleted, and the cached list
            // is used instead.
            if (File.Exists(m_updateListFile + "latest") && ValidateUpdateList(m_updateListFile + "latest", out UpdateListVersion))
            {
                // Only a list whose compatible_version is at most maxCompatibleVersion replaces
                // the cache. For example, with a max of 3, a list stating 4 is discarded, the flag
                // below is raised, and the older cached list is still processed.
                if (UpdateListVersion <= maxCompatibleVersion)
                {
                    // File.Move on .NET Framework 4.0 throws if the target exists, so the old
                    // cache is deleted first. Between the delete and the move there is briefly no
                    // cached list.
                    if (File.Exists(m_updateListFile))
                    {
                        File.Delete(m_updateListFile);
                    }
                    File.Move(m_updateListFile + "latest", m_updateListFile);
                }
                else
                {
                    IsNewerUnsupportedVersionAvailableOnline = true;
                    // Removal of the rejected download is best effort, and a failure here is
                    // ignored.
                    try
                    {
                        File.Delete(m_updateListFile + "latest");
                    }
                    catch
                    {
                    }
                }
            }

            // Without any list file, no sets are built and FirmwareSets stays empty.
            if (File.Exists(m_updateListFile))
            {
                ProcessUpdatelist();
            }

            if (FirmwareSourceReady != null)
                FirmwareSourceReady(this);
        }
        /// <summary>
        /// Runs on the finalizer thread. It removes the binaries and temp folders but keeps the
        /// cache folder, so the update list can still serve as a fallback. Failures are only
        /// logged, because an exception escaping a finalizer would end the process.
        /// </summary>
        ~FWRWebSource()
        {
            try
            {
                Console.WriteLine("Removing firmware web source: " + m_name);
                Directory.Delete(ParentLibrary.GetBinaryFolder(this), true);
            }
            catch
            {
                Program.Log.LogLine("Failed to remove binaries folder for " + m_name, LogMsgType.LogMsgError, false);
            }
            try
            {
                Directory.Delete(ParentLibrary.GetTempFolder(this), true);
            }
            catch
            {
                Program.Log.LogLine("Failed to remove temp folder for " + m_name, LogMsgType.LogMsgError, false);
            }
        }

        /// <summary>
        /// Returns true only when the first update_list end tag is reached after a parseable
        /// compatible_version attribute. A self-closing update_list yields no EndElement, so it
        /// falls through to false. Any exception also gives false, with ListVersion 0.
        /// </summary>
        private bool ValidateUpdateList(string UpdateList, out int ListVersion)
        {
            ListVersion = 0;

            if (!File.Exists(UpdateList))
            {
                return false;
            }

            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreWhitespace = true;

                // Closed on every path, so the file is not left open after a bad list.
                using (XmlReader reader = XmlReader.Create(UpdateList, settings))
                {
                    bool VersionFound = false;

                    while (reader.Read())
                    {
                        // Process an update list element
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "update_list")
                        {
                            // Process all the attributes of the update_list element
                            while (reader.MoveToNextAttribute())
                            {
                                // Choose what to do with the attribute based on the name of the attribute
                                if (reader.Name == "compatible_version")
                                {
                                    if (!int.TryParse(reader.Value, out ListVersion))
                                    {
                                        reader.Close();
                                        return false;
                                    }
                                    VersionFound = true;
                                }
                            }
                        }

                        // If its at the end of a update list element, continue
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "update_list")
                        {
                            reader.Close();
                            if (VersionFound)
                            {
                                return true;
                            }
                            return false;
                        }
                    }

                    // THIS EOF SHOULD NEVER BE REACHED, if it is, something went wrong.
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        private void ProcessUpdatelist()
        {
            if (!File.Exists(m_updateListFile))
                return;

            // Only XmlException is caught and logged, keeping whatever sets were added before the
            // corruption. The Exception thrown for a non-numeric compatible_version propagates out
            // of the constructor.
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreWhitespace = true;

                // Closed on every path, so a corrupt list does not stay open.
                using (XmlReader reader = XmlReader.Create(m_updateListFile, settings))
                {
                    while (reader.Read())
                    {
                        // Process an update list element
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "update_list")
                        {
                            // Process all the attributes of the update_list element
                            while (reader.MoveToNextAttribute())
                            {
                                // Choose what to do with the attribute based on the name of the attribute
                                switch (reader.Name)
                                {
                                    case "compatible_version":
                                        // On failure TryParse sets m_compatibleVersion to 0, so the
                                        // logged "Leaving" value is 0.
                                        if (!int.TryParse(reader.Value, out m_compatibleVersion))
                                        {
                                            Program.Log.LogLine(string.Format("Unable to parse Compatible version property for {0} from {1}, Leaving {2}", m_name, reader.Value, m_compatibleVersion),
                                                LogMsgType.LogMsgWarning, false);

                                            reader.Close();
                                            throw new Exception(string.Format("Unable to read compatible version from {0} update list.", m_name));
                                        }
                                        break;
                                    case "last_updated":
                                        // On failure m_lastListUpdate becomes DateTime.MinValue, and
                                        // parsing continues.
                                        if (!DateTime.TryParse(reader.Value, out m_lastListUpdate))
                                        {
                                            Program.Log.LogLine(string.Format("Unable to parse Last list update date for {0} from {1}, Leaving {2}", m_name, reader.Value, m_lastListUpdate),
                                                LogMsgType.LogMsgWarning, false);
                                        }
                                        break;
                                    default:
                                        Program.Log.LogLine(string.Format("Unknown attribute <update_list {0}={1}>, while processing {2}", reader.Name, reader.Value, m_name),
                                            LogMsgType.LogMsgWarning, false);
                                        break;
                                }
                            }

                            // Process all the elements in an update list element
                            while (reader.Read())
                            {
                                // Check for the end of the update_list elm
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "update_list")
                                    break;

                                // Process as a family element?
                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "family")
                                {
                                    ProcessFamilyElement(reader);
                                }
                            }
                        }
                    }

                    reader.Close();
                }
            }
            catch (XmlException e)
            {
                // Update list xml is corrupt. 
                Program.Log.LogLine("Update list of " + m_name + " is corrupt, its firmware list may be incomplete", LogMsgType.LogMsgWarning);
                Program.Log.LogLine(e);
            }
        }
        private void ProcessFamilyElement(XmlReader reader)
        {
            if (reader == null ||
                (reader.NodeType != XmlNodeType.Element || reader.Name != "family"))
                return;

            // Passed down unchanged as the raw comma-delimited string. A family without models
            // passes an empty string.
            string models = "";


            // Process all the attributes of the family element
            while (reader.MoveToNextAttribute())
            {
                // Choose what to do with the attribute based on the name of the attribute
                switch (reader.Name)
                {
                    case "models":
                        // Models attribute - a comma delimetered list of models belonging to a family
                        models = reader.Value;
                        break;
                    default:
                        Program.Log.LogLine(string.Format("Unknown attribute <family {0}={1}>, while processing {2}", reader.Name, reader.Value, m_name),
                            LogMsgType.LogMsgWarning, false);
                        break;
                }
            }

            // Process all the elements in a family element
            while (reader.Read())
            {
                // Check for the end of the family elm
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "family")
                    break;

                // Process as a generation element?
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "generation")
                {
                    ProcessGenerationElement(reader, models);
                }
            }
        }
        private void ProcessGenerationElement(XmlReader reader, string models)
        {
            if (reader == null ||
                (reader.NodeType != XmlNodeType.Element || reader.Name != "generation"))
                return;

            string serialNumbers = string.Empty;
            string hardwareRevisions = string.Empty;

            // Process all the attributes of the generation element
            while (reader.MoveToNextAttribute())
            {
                // Choose what to do with the attribute based on the name of the attribute
                switch (reader.Name)
                {
                    case "serial":
                        // Serial attribute - the serial number of a generation.
                        serialNumbers = reader.Value;
                        break;
                    case "hw_revisions":
                        hardwareRevisions = reader.Value;
                        break;
                    // Accepted and ignored so it is not logged as an unknown attribute.
                    case "max_main":
                        // Deprecated
                        break;
                    default:
                        Program.Log.LogLine(string.Format("Unknown attribute <generation {0}={1}>, while processing {2}", reader.Name, reader.Value, m_name),
                            LogMsgType.LogMsgWarning, false);
                        break;
                }
            }

            // Process all the elements in a generation element
            while (reader.Read())
            {
                // Check for the end of the generation elm
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "generation")
                    break;

                // Process as an fwr_file element?
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "fwr_file")
                {
                    ProcessFWRFileElement(reader, models, serialNumbers, hardwareRevisions);
                }
            }
        }
        private void ProcessFWRFileElement(XmlReader reader, string models, string serialNumbers, string hardwareRevisions)
        {
            if (reader == null ||
                (reader.NodeType != XmlNodeType.Element || reader.Name != "fwr_file"))
                return;

            // A missing or unparseable release_date leaves today's date, which the log shows.
            DateTime releaseDate = DateTime.Today;
            DateTime parsedDate;
            string version = string.Empty;

            // Process all the attributes of the fwr_file element
            while (reader.MoveToNextAttribute())
            {
                // Choose what to do with the attribute based on the name of the attribute
                switch (reader.Name)
                {
                    case "version":
                        version = reader.Value;
                        break;
                    case "release_date":
                        // TryParse writes DateTime.MinValue on failure, so it parses into its own variable.
                        if (DateTime.TryParse(reader.Value, out parsedDate))
                        {
                            releaseDate = parsedDate;
                        }
                        else
                        {
                            Program.Log.LogLine(string.Format("Unable to parse Release date for {0} from {1}, Leaving {2}", m_name, reader.Value, releaseDate),
                                LogMsgType.LogMsgWarning, false);
                        }
                        break;
                    default:
                        Program.Log.LogLine(string.Format("Unknown attribute <fwr_file {0}={1}>, while processing {2}", reader.Name, reader.Value, m_name),
                            LogMsgType.LogMsgWarning, false);
                        break;
                }
            }

            // Process all the nodes in a fwr_file element
            while (reader.Read())
            {
                // Check for the end of a fwr_file elm
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "fwr_file")
                    break;

                // Process fwr file text
                if (reader.NodeType == XmlNodeType.Text)
                {
                    try
                    {
                        m_firmwares.Add(new FWRFirmwareSet(this, Path, version, reader.Value,
                                        releaseDate, models, serialNumbers, hardwareRevisions));
                    }
                    catch
                    {
                        Program.Log.LogLine("Failed to create firmware file " + reader.Value, LogMsgType.LogMsgError, true);
                    }
                }
            }
        }
        #endregion

        #region IFirmwareSource Members

        public string Name
        {
            get { return m_name; }
        }

        public string DisplayName
        {
            get { return m_name; }
        }
        public string Path
        {
            get { return m_serverAdress; }
        }

        /// <summary>
        /// Returns a snapshot, so callers cannot modify the internal list, and sets added later do
        /// not appear in it.
        /// </summary>
        public System.Collections.Generic.ICollection<IFirmwareSet> FirmwareSets
        {
            get
            {
                // return a copy of the List as an ICollection.
                List<IFirmwareSet> VolatileCopy = new List<IFirmwareSet>(m_firmwares.ToArray());
                return VolatileCopy;
            }
        }

        public IFirmwareLibrary ParentLibrary
        {
            get { return m_parentLibrary; }
        }

        public event IFirmwareLibraryChangedHandler FirmwareSetAdded;

        public event IFirmwareLibraryChangedHandler FirmwareSetRemoved;

        public event IFirmwareSourceReadyHandler FirmwareSourceReady;

        public string CacheFolder
        {
            get { return m_parentLibrary.GetCacheFolder(this); }
        }

        public string BinariesFolder
        {
            get { return m_parentLibrary.GetBinaryFolder(this); }
        }
        public string TempFolder
        {
            get { return m_parentLibrary.GetTempFolder(this); }
        }
        /// <summary>
        /// The set is not used, and all sets share this source's cache folder. Temp and binary
        /// folders get a subfolder per set.Name.
        /// </summary>
        public string GetCacheFolder(IFirmwareSet set)
        {
            return m_parentLibrary.GetCacheFolder(this);
        }
        public string GetTempFolder(IFirmwareSet set)
        {
            return System.IO.Path.Combine(m_parentLibrary.GetTempFolder(this), set.Name);
        }

        public string GetBinaryFolder(IFirmwareSet set)
        {
            return System.IO.Path.Combine(m_parentLibrary.GetBinaryFolder(this), set.Name);
        }

        /// <summary>
        /// This source is read only: it never accepts files, and AddFile always throws.
        /// </summary>
        public bool CanAddFile(string fileName, IDeviceItem device)
        {
            return false;
        }

        public bool CanAddFile(string fileName)
        {
            return false;
        }

        public void AddFile(string fileName)
        {
            throw new IFirmwareSourceUnsupportedFileException();
        }

        #endregion

        #region IEquatable<IFirmwareSource> Members

        /// <summary>
        /// Compares the normalised server address, case-sensitively, so sources built from an
        /// address with and without a trailing slash are equal.
        /// </summary>
        public bool Equals(IFirmwareSource other)
        {
            FWRWebSource o = other as FWRWebSource;

            if (o == null)
                return false;

            return String.Compare(m_serverAdress, o.m_serverAdress, false) == 0;
        }

        #endregion

        #region Object Overrides
        public override bool Equals(object obj)
        {
            // Anything other than an FWRWebSource falls back to reference equality.
            if (!(obj is FWRWebSource))
                return base.Equals(obj);

            FWRWebSource other = obj as FWRWebSource;

            // Here the address comparison ignores case.
            return String.Compare(m_serverAdress, other.m_serverAdress, true) == 0;
        }
        public override int GetHashCode()
        {
            // Built from the address alone, ignoring case as Equals does.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(m_serverAdress);
        }
        #endregion
    }
}
