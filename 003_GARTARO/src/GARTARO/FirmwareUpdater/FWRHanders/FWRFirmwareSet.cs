/*
 * Models one firmware release package, a zip archive from a firmware source, and records which
 * devices and hardware revisions its manifest supports. The constructor maps models from the
 * update list and copies a local package into the cache. If a cached file is present, it reads the
 * manifest at once; otherwise Download fetches the file and FileDownloadedCallback reads the
 * manifest when it arrives. ReadManifest hands each release or system_package element to a parser,
 * and these fill a name-keyed map and a numeric-id-keyed map. Version, DisplayName and
 * VerifyDevice choose between the two maps with the same compatible-version test, and
 * compatibility checks, binary lookup and component listing all go through VerifyDevice.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using GARTARO.FirmwareUpdater.Interfaces;
using GARTARO.FirmwareUpdater.Utilities;

namespace GARTARO.FirmwareUpdater.FWRHanders
{
    /// <summary>
    /// Equality and hashing use only the original URI, so two sets built from the same address
    /// compare equal; PropertyChanged is raised for ReleaseDate, IsDownloading and NeedsDownload.
    /// </summary>
    class FWRFirmwareSet : IFirmwareSet, INotifyPropertyChanged, IEquatable<IFirmwareSet>
    {
        #region Internal Fields

        /// <summary>
        /// Supplies the cache, binary and temp folders; the constructor throws before anything else
        /// if it is null.
        /// </summary>
        readonly IFirmwareSource m_source;
        /// <summary>
        /// Filled from the release_version attribute of a release or the version attribute of a
        /// system package; PackageVersion turns null into an empty string.
        /// </summary>
        string m_releaseVersion = string.Empty;
        /// <summary>
        /// Cache path built from the source's cache folder and the file name with '/' turned into
        /// '\', so "fw/a.fwr" becomes "&lt;cache folder&gt;\fw\a.fwr".
        /// </summary>
        readonly FileInfo m_fwrCachedFile = null;
        /// <summary>
        /// Built by plain concatenation of source path and file name, so the source path must end
        /// with its own separator; a file URI makes the set local.
        /// </summary>
        readonly Uri m_fwrOriginalFile = null;
        const string MANIFEST_FILE_NAME = @"Manifest.xml";
        /// <summary>
        /// True for file URIs; such packages are copied into the cache by the constructor and
        /// NeedsDownload always reports false for them.
        /// </summary>
        readonly bool m_isLocal;
        /// <summary>
        /// Becomes true only after ReadManifest parses to the end without an exception; while
        /// false, GetFirmwareBinary throws, NeedsExtraction reports true and CompatibleComponents
        /// returns an empty list.
        /// </summary>
        bool m_hasManifestBeenRead;
        readonly string m_name;
        /// <summary>
        /// Picks id-based or name-based model matching; a system package accepts only 1 or 2 here.
        /// </summary>
        int m_compatibleVersion;
        /// <summary>
        /// Serial number prefixes; an empty array places no serial restriction on a device.
        /// </summary>
        readonly string[] m_serialNumbersCondition;
        /// <summary>
        /// Starts as the date given to the constructor and is replaced only by a manifest date that
        /// parses.
        /// </summary>
        DateTime m_releaseDate;
        /// <summary>
        /// Null or empty means HasReleaseNotes is false.
        /// </summary>
        private string m_releaseNotesFileName;
        /// <summary>
        /// Holds only components that ended up with at least one file.
        /// </summary>
        List<FWRFirmwareComponent> m_components;
        /// <summary>
        /// Backs IsDownloading: Download sets it and FileDownloadedCallback clears it.
        /// </summary>
        bool m_hasDownloadBeenRequested;

        /// <summary>
        /// Set by the last top-level manifest element read: true for system_package, false for
        /// release.
        /// </summary>
        bool m_isSystemPack = false;
        /// <summary>
        /// Model name to version and hardware revision entries. Constructor entries stay after the
        /// manifest adds its own, so lookups see both.
        /// </summary>
        MapToList<string, VersionAndHwRevision> m_model2VersionAndHwRevision = new MapToList<string, VersionAndHwRevision>();

        /// <summary>
        /// Numeric model id map, used instead of the name map when the compatible version is above
        /// 1 for system packs or above 4 otherwise.
        /// </summary>
        MapToList<uint, VersionAndHwRevision> m_modelId2VersionAndHwRevision = new MapToList<uint, VersionAndHwRevision>();

        #endregion Internal Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:FWRFirmwareSet"/> class.
        /// </summary>
        public FWRFirmwareSet(IFirmwareSource source,
                              string sourcePath,
                              string name,
                              string fwrFileName,
                              DateTime releaseDate,
                              string models,
                              string serialNumbers,
                              string hardwareRevisions)
        {
            m_source = source;
            if (m_source == null)
            {
                // Thrown before the cache folder is asked for, since that call needs the source.
                throw new NullReferenceException("Firmware Release cannot be initialized without the source");
            }
            // Trimmed here so the URI, the default name and the cache path all use the same text.
            fwrFileName = fwrFileName.Trim();

            m_fwrOriginalFile = new Uri(sourcePath + fwrFileName); // Turns out this checks for other errors..
            // Without a name the last URI segment is used, so an address ending in /fw/pack.fwr
            // gives "pack.fwr".
            m_name = string.IsNullOrEmpty(name) ? m_fwrOriginalFile.Segments[m_fwrOriginalFile.Segments.Length - 1] : name;

            string fileFullName = Path.Combine(m_source.GetCacheFolder(this), fwrFileName.Trim().Replace('/', '\\'));
            m_fwrCachedFile = new FileInfo(fileFullName);
            m_isLocal = m_fwrOriginalFile.IsFile;
            m_compatibleVersion = 0;

            // Empty entries are dropped, so ",," or an empty string gives no conditions.
            m_serialNumbersCondition = String.IsNullOrEmpty(serialNumbers) ? new string[0] :
                serialNumbers.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // The update list's models and hardware revisions, keyed by name, let a set that is not yet downloaded match.
            foreach (var model in (models ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The raw name argument stands as the version of these entries. Hardware revisions
                // are split without dropping empty entries, so "A,,B" keeps an empty revision
                // between A and B.
                m_model2VersionAndHwRevision.Add(model, new VersionAndHwRevision(name,
                    String.IsNullOrEmpty(hardwareRevisions) ? null : hardwareRevisions.Split(',')));
            }
            m_releaseDate = releaseDate;
            m_hasManifestBeenRead = false;

            m_components = new List<FWRFirmwareComponent>();
            // Local packages are copied into the cache, overwriting any earlier copy, so later
            // reads and extraction always work on the cached file.
            if (m_isLocal)
            {
                if (!m_fwrCachedFile.Directory.Exists) m_fwrCachedFile.Directory.Create();
                File.Copy(m_fwrOriginalFile.LocalPath, m_fwrCachedFile.FullName, true); // Copy file to chache
            }

            // A local set, or a remote set whose cached copy is present and non-empty, is parsed
            // now; otherwise parsing waits for the download callback.
            if (!NeedsDownload) ReadManifest(m_fwrCachedFile.FullName);
        }

        #endregion Constructors

        public int CompatibleVersion
        {
            // Zero until a manifest supplies a value.
            get { return m_compatibleVersion; }
        }

        public string OriginalFileName
        {
            get { return m_fwrOriginalFile.OriginalString; }
        }

        /// <summary>
        /// Returns quietly when the file is missing, leaving the manifest unread. Each element
        /// handler reads up to its own end element, so the outer loop continues after it.
        /// Exceptions from the parsers propagate to the caller.
        /// </summary>
        void ReadManifest(string firmwareFilePath)
        {
            if (!File.Exists(firmwareFilePath))
            {
                return;
            }

            Program.Log.LogLine("Processing " + m_name + " firmware release");
            //   Extract Manifest from Package and extract Firmware Package description
            using (MemoryStream stm = ZipFileHandler.ExtractComponentAsStream(firmwareFilePath, MANIFEST_FILE_NAME))
            {
                XmlReaderSettings settings = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true };

                XmlReader reader = XmlReader.Create(stm, settings);

                // If a manifest holds both kinds of element, mappings and components from all of
                // them accumulate and the flag keeps the last kind seen.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "release")
                    {
                        // Must be set before parsing, because the release parser reads it when
                        // choosing between id and name keys.
                        m_isSystemPack = false;
                        ProcessReleaseElement(reader);
                    }
                    else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "system_package")
                    {
                        m_isSystemPack = true;
                        ProcessSystemPackageElement(reader);
                    }
                }
            }
            m_hasManifestBeenRead = true;
        }

        /// <summary>
        /// Reads the release attributes, maps every listed model by id or by name, then parses
        /// child component elements until &lt;/release&gt;.
        /// </summary>
        void ProcessReleaseElement(XmlReader reader)
        {
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "release") return;

            // A release that names no models maps none.
            List<string> models = new List<string>();
            // Stays null when there is no hw_revisions attribute, and the null is passed on to
            // every entry.
            string[] hwRevisions = null;

            // <release compatible_version="1" release_date="2010-07-14" release_notes="Release_notes.txt">
            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "compatible_version":  // Determine if there IS a overlap between Version supported by this fwr and software?
                        // int.TryParse writes 0 on failure, so an unreadable value leaves 0 and
                        // name-based matching.
                        if (!int.TryParse(reader.Value, out m_compatibleVersion))
                        {
                            Program.Log.LogLine(string.Format("Unable to parse Compatible version property for {0} from {1}, Leaving {2}",
                                                              m_name, reader.Value, m_compatibleVersion), LogMsgType.LogMsgWarning);
                        }
                        break;
                    case "models":  // Determine if there IS a overlap between Model Attribute of this fwr and this device?
                        // Fills the same list as model_ids, so if both attributes appear the later
                        // one wins.
                        models = reader.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        break;
                    case "model_ids":  // Determine if there IS a overlap between Model Attribute of this fwr and this device?
                        models = reader.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        break;
                    case "release_date":    // query date..
                        // DateTime.TryParse writes DateTime.MinValue on failure, so it parses into its
                        // own variable and the date passed to the constructor stays.
                        DateTime releaseDate;
                        if (DateTime.TryParse(reader.Value, out releaseDate))
                        {
                            m_releaseDate = releaseDate;
                        }
                        else
                        {
                            Program.Log.LogLine(string.Format("Unable to parse Release date for {0} from {1}, Leaving {2}",
                                                              m_name, reader.Value, m_releaseDate), LogMsgType.LogMsgWarning);
                        }
                        break;
                    case "release_notes":
                        m_releaseNotesFileName = reader.Value;
                        break;
                    case "release_version":
                        m_releaseVersion = reader.Value;
                        break;
                    case "hw_revisions":
                        hwRevisions = reader.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "name":    // Optional..
                        break;
                    default:
                        Program.Log.LogLine(string.Format("Unknown attribute {0}={1}, while processing {2}", reader.Name, reader.Value, m_name),
                                            LogMsgType.LogMsgWarning);
                        break;
                }

            }

            // m_isSystemPack is false here, so ids are used only when compatible_version is above
            // 4. For example, compatible_version="5" with model "0x080000D2" stores id 0x080000D2,
            // while with "3" the same text becomes a name key.
            foreach (var model in models)
            {
                var vhw = new VersionAndHwRevision(m_releaseVersion, hwRevisions);
                if ((m_isSystemPack && 1 < m_compatibleVersion) || (!m_isSystemPack && 4 < m_compatibleVersion))
                {
                    var hexDigits = model;

                    // Only a lowercase "0x" prefix is removed, because hex parsing with
                    // NumberStyles.HexNumber accepts digits only.
                    if (hexDigits.Length > 1 && hexDigits[0] == '0' && hexDigits[1] == 'x') {
                        hexDigits = hexDigits.Substring(2, hexDigits.Length - 2);
                    }

                    uint modelId;
                    if (uint.TryParse(hexDigits, NumberStyles.HexNumber, null, out modelId))
                    {
                        m_modelId2VersionAndHwRevision.Add(modelId, vhw);
                    }
                    else
                    {
                        var msg = String.Format("Can't read model_id attribute {0}=\"{1}\"> ({2})", reader.Name, reader.Value, m_name);
                        Program.Log.LogLine(msg, LogMsgType.LogMsgError);
                    }
                }
                else
                {
                    m_model2VersionAndHwRevision.Add(model, vhw);
                }
            }


            // Only component children are parsed; other nodes are passed over until </release>.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "release") break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "component")
                {
                    ProcessComponentElement(reader);
                }
            }
        }

        /// <summary>
        /// Reads the system_package attributes, then parses firmware_package children until
        /// &lt;/system_package&gt;. A compatible version other than 1 or 2 throws and aborts the
        /// whole manifest read.
        /// </summary>
        void ProcessSystemPackageElement(XmlReader reader)
        {
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "system_package") return;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "compatible_version":  // Determine if there IS a overlap between Version supported by this fwr and software?
                        if (!int.TryParse(reader.Value, out m_compatibleVersion))
                        {
                            Program.Log.LogLine(string.Format("Unable to parse Compatible version property for {0} from {1}, Leaving {2}",
                                                              m_name, reader.Value, m_compatibleVersion), LogMsgType.LogMsgWarning);
                        }
                        // Because TryParse leaves 0 on failure, "abc" fails this check just like
                        // "3" does; both log and throw.
                        if (1 != m_compatibleVersion && 2 != m_compatibleVersion)
                        {
                            Program.Log.LogLine(string.Format("Can't read firmware package. Illegal Compatible version. Only 1 and 2 is allowed. Property for {0} from {1}, Leaving {2}",
                                                  m_name, reader.Value, m_compatibleVersion), LogMsgType.LogMsgError);

                            throw new Exception(String.Format("Unsupported content in Manifest.xml {3} (Name:{0} Type: {1} Value: {2})", reader.Name, reader.NodeType.ToString(), reader.Value, m_name));
                        }
                        break;
                    case "date":    // query date..
                        // Parsed into its own variable, so a bad date keeps the one given.
                        DateTime releaseDate;
                        // Parsed into its own variable, because on failure TryParse would
                        // overwrite the date with DateTime.MinValue.
                        if (DateTime.TryParse(reader.Value, out releaseDate))
                        {
                            m_releaseDate = releaseDate;
                        }
                        else
                        {
                            Program.Log.LogLine(string.Format("Unable to parse Release date for {0} from {1}, Leaving {2}",
                                                              m_name, reader.Value, m_releaseDate), LogMsgType.LogMsgWarning);
                        }
                        break;
                    case "version":
                        m_releaseVersion = reader.Value;
                        break;
                    case "name":    // Optional..
                        break;
                    default:
                        Program.Log.LogLine(string.Format("Unknown attribute {0}={1}, while processing {2}", reader.Name, reader.Value, m_name),
                                            LogMsgType.LogMsgWarning);
                        break;
                }
            }

            // Children other than firmware_package are skipped.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "system_package") break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "firmware_package")
                {
                    ProcessFirmwarePackagetElement(reader);
                }
            }
        }

        /// <summary>
        /// Maps one firmware_package to a version and hardware revisions. Here the attributes
        /// present choose the map, not the compatible version, so one package can fill both the
        /// name map and the id map.
        /// </summary>
        void ProcessFirmwarePackagetElement(XmlReader reader)
        {
            if (reader == null || reader.NodeType != XmlNodeType.Element || reader.Name != "firmware_package") return;
            /*
             <model_ids>0x080000D2</model_ids>
             <hw_revisions></hw_revisions>
             <version>v0.0.0-RC7-38-g999c259</version>
             */
            List<string> models = null;
            List<string> modelIds = null;
            string[] hwRevisions = null;
            string version = null;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "firmware_package":
                        // The attribute value is treated as comma-separated model names.
                        models = reader.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        // This attribute doesn't currently supply model ids
                        break;
                    case "models":
                        models = reader.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        break;
                    case "model_ids":
                        modelIds = reader.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        break;
                    case "hw_revisions":
                        hwRevisions = reader.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case "version":
                        version = reader.Value;
                        break;
                    default:
                        var msg = string.Format("Unknown attribute in <component {0}=\"{1}\"> ({2})", reader.Name, reader.Value, m_name);
                        Program.Log.LogLine(msg, LogMsgType.LogMsgWarning);
                        break;
                }
            }

            // Nothing inside the element is used; the reader is only moved to its end element.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "firmware_package") break;
            }
            
            // Null when the attribute is absent; an empty attribute gives an empty list and maps
            // nothing. One entry is shared by every listed model.
            if (models != null) {
                var vhw = new VersionAndHwRevision(version, hwRevisions);
                foreach (var model in models)
                {
                    m_model2VersionAndHwRevision.Add(model, vhw);
                }
            }
            
            if (modelIds != null) {
                var vhw = new VersionAndHwRevision(version, hwRevisions);
                foreach (var modelId in modelIds) {
                    var hexDigits = modelId;

                    // Same prefix handling as in the release parser, so "0x080000D2" and
                    // "080000D2" give the same id.
                    if (hexDigits.Length > 1 && hexDigits[0] == '0' && hexDigits[1] == 'x') {
                        hexDigits = hexDigits.Substring(2, hexDigits.Length - 2);
                    }

                    uint mid;
                    if (uint.TryParse(hexDigits, NumberStyles.HexNumber, null, out mid))
                    {
                        m_modelId2VersionAndHwRevision.Add(mid, vhw);
                    }
                    else
                    {
                        var msg = String.Format("Can't read model_id attribute {0}=\"{1}\"> ({2})", reader.Name, reader.Value, m_name);
                        Program.Log.LogLine(msg, LogMsgType.LogMsgError);
                    }
                }
            }
            
        }

        /// <summary>
        /// Builds one component from its type attribute and its firmware_file, alert and language
        /// children. A component with no type is skipped through &lt;/component&gt; and not added.
        /// </summary>
        void ProcessComponentElement(XmlReader reader)
        {
            if (reader == null || reader.NodeType != XmlNodeType.Element || reader.Name != "component") return;

            string compTypeString = "";
            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name)
                {
                    case "type":
                        compTypeString = reader.Value;
                        break;
                    default:
                        var msg = string.Format("Unknown attribute in <component {0}=\"{1}\"> ({2})", reader.Name, reader.Value, m_name);
                        Program.Log.LogLine(msg, LogMsgType.LogMsgWarning);
                        break;
                }
            }

            FWRFirmwareComponent component;
            if (compTypeString != "")
            {
                component = new FWRFirmwareComponent(this, compTypeString, "", false); // true for BL
            }
            else
            {
                var msg = string.Format("Invalid component in {0} (T: {1})", m_name, compTypeString);
                Program.Log.LogLine(msg, LogMsgType.LogMsgWarning);
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "component") break;
                }
                return; // Abort parsing..
            }

            // Comments and whitespace are ignored by the reader settings, so any child other than
            // the three known elements throws and abandons the manifest read.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "component") break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "firmware_file")
                {
                    // model_ids and destination attributes are accepted but unused; the
                    // destination path comes from the element's text.
                    string serialNumbers = "";
                    string version = "";
                    string mount = "";
                    var destination = "";

                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.Name)
                        {
                            case "mount":
                                mount = reader.Value;
                                break;
                            case "version":
                                version = reader.Value;
                                break;
                            case "serial":
                                serialNumbers = reader.Value;
                                break;
                            case "model_ids":
                                break;
                            case "destination":
                                break;
                            default:
                                var msg = string.Format("Unknown attribute in <firmware_file {0}=\"{1}\"> ({2})", reader.Name, reader.Value, m_name);
                                Program.Log.LogLine(msg, LogMsgType.LogMsgWarning);
                                break;
                        }
                    }
                    // The last text node wins; any other node inside firmware_file is logged and
                    // skipped.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "firmware_file") break;
                        if (reader.NodeType == XmlNodeType.Text)
                        {
                            destination = reader.Value;
                            continue;
                        }
                        var msg = string.Format("Unexpected item in <firmware_file> in {2} ( T: {0}, V: {1} )", reader.NodeType.ToString(), reader.Value, m_name);
                        Program.Log.LogLine(msg, LogMsgType.LogMsgWarning);
                    }
                    // Text is taken relative to the source's binary folder. If the text is already
                    // rooted, Path.Combine returns it unchanged.
                    FWRFirmwareFile fwrFile = new FWRFirmwareFile(component, Path.Combine(Source.GetBinaryFolder(this), destination), version, mount, serialNumbers);
                    component.AddFWRFirmwareFile(fwrFile);
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "alert")
                {
                    // Marked even when no message text follows.
                    component.HasAlert = true;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "alert") break;
                        while (reader.MoveToNextAttribute())
                        {
                            switch (reader.Name)
                            {
                                default:
                                    var msg = string.Format("Unknown attribute in <alert {0}=\"{1}\"> ({2})", reader.Name, reader.Value, m_name);
                                    Program.Log.LogLine(msg, LogMsgType.LogMsgWarning);
                                    break;
                            }
                        }
                        // Text inside the alert becomes the message; with several text nodes the
                        // last one wins.
                        if (reader.NodeType == XmlNodeType.Text)
                        {
                            component.AlertMessage = reader.Value;
                        }
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "language")
                {
                    var version = string.Empty;
                    var destination = string.Empty;

                    // Only version is read; the text content becomes the destination.
                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.Name)
                        {
                            case "version":
                                version = reader.Value;
                                break;
                            default:
                                var msg = string.Format("Unknown attribute in <language {0}=\"{1}\"> ({2})", reader.Name, reader.Value, m_name);
                                Program.Log.LogLine(msg, LogMsgType.LogMsgWarning);
                                break;
                        }
                    }

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "language") break;
                        if (reader.NodeType == XmlNodeType.Text)
                        {
                            destination = reader.Value;
                            continue;
                        }
                        var msg = string.Format("Unexpected item in <language> in {2} ( T: {0}, V: {1} )", reader.NodeType.ToString(), reader.Value, m_name);
                        Program.Log.LogLine(msg, LogMsgType.LogMsgWarning);
                    }

                    // Added even when version or text is empty, because both default to empty
                    // strings.
                    component.AddLanguageComponent(destination, version);
                }
                else
                {
                    Program.Log.LogLine(string.Format("{3} (Name:{0} Type: {1} Value: {2})", reader.Name, reader.NodeType.ToString(), reader.Value, m_name));
                    throw new Exception(String.Format("Unsupported content in Manifest.xml {3} (Name:{0} Type: {1} Value: {2})", reader.Name, reader.NodeType.ToString(), reader.Value, m_name));
                }
            }
            // Whether a component is kept depends only on its Files collection; empty ones are
            // logged at debug level and dropped.
            if (component.Files.Count > 0)
            {
                m_components.Add(component);
            } else {
                Program.Log.LogLine(String.Format("{0}: Skipping empty component {1}", m_name, component.Name), LogMsgType.LogMsgDebug);
            }
        }


        #region IFirmwareSetProperties.
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Get value for the version property for the firmware set.
        /// If the device isn't supported a empty string is returned.
        /// </summary>
        /// <param name="device">The device to test against.</param>
        /// <returns>true if there's a device matching the criterea.</returns>
        public string DisplayName(IDeviceItem device)
        {
            // Only system packages get a decorated name. Inside this branch the test reduces to a
            // compatible version above 1, e.g. entry version "v1.2" and package version "3.0" give
            // "v1.2 (Sys. 3.0)". With no matching revision, the name is returned.
            if (m_isSystemPack)
            {
                List<VersionAndHwRevision> hwList;
                if ((m_isSystemPack && 1 < m_compatibleVersion) || (!m_isSystemPack && 4 < m_compatibleVersion))
                {
                    hwList = m_modelId2VersionAndHwRevision.Get(device.ModelId);
                }
                else
                {
                    hwList = m_model2VersionAndHwRevision.Get(device.ModelName);
                }

                foreach (var hw in hwList)
                {
                    if (hw.HasHwRevision(device.HardwareRevision))
                        return hw.GetVersion() + " (Sys. " + this.PackageVersion + ")";
                }
            }
            return m_name;
        }
        /// <summary>
        /// The version for the components within this firmware set.
        /// </summary>
        /// <param name="device">The device to test the version against.</param>
        /// <returns>empty string on invalid device. Ohterwise the version.</returns>
        public string Version(IDeviceItem device)
        {
            // Returns the version of the first entry that lists the device's hardware revision,
            // searching the map the compatible version selects; no match or a null device gives
            // "".
            if (device == null) return "";

            List<VersionAndHwRevision> hwList;
            if ((m_isSystemPack && 1 < m_compatibleVersion) || (!m_isSystemPack && 4 < m_compatibleVersion))
            {
                hwList = m_modelId2VersionAndHwRevision.Get(device.ModelId);
            }
            else
            {
                hwList = m_model2VersionAndHwRevision.Get(device.ModelName);
            }

            foreach (var hw in hwList)
            {
                // Entries are tried in the order they were added, so constructor entries come
                // before manifest entries for the same key.
                if (hw.HasHwRevision(device.HardwareRevision))
                    return hw.GetVersion();
            }
            return "";
        }

        public IFirmwareSource Source
        {
            get { return m_source; }
        }

        public DateTime ReleaseDate
        {
            get
            {
                return m_releaseDate;
            }
            set
            {
                m_releaseDate = value;
                // Raised on every set, even when the value is unchanged.
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ReleaseDate"));
            }
        }

        public bool NeedsDownload
        {
            get
            {
                if (m_isLocal) return false;
                // A fresh FileInfo reads the disk now instead of relying on the state captured in
                // m_fwrCachedFile.
                FileInfo cachedFile = new FileInfo(m_fwrCachedFile.FullName);
                // A zero-length cached file counts as missing, so a failed partial write triggers
                // another download.
                return (!cachedFile.Exists || cachedFile.Length <= 0L);
            }
        }

        public bool IsDownloading
        {
            get
            {
                return m_hasDownloadBeenRequested;
            }
            private set
            {
                // Only a real change raises PropertyChanged.
                if (IsDownloading == value) return;

                m_hasDownloadBeenRequested = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsDownloading"));
            }
        }

        public bool NeedsExtraction
        {
            // True until the manifest is read, then true if any component file is absent from the
            // binary folder; with no components it is false.
            get
            {
                if (!m_hasManifestBeenRead) return true; // Very indirect path to this solution..
                string dir = Source.GetBinaryFolder(this);
                foreach (var component in m_components)
                {
                    foreach (var file in component.Files)
                    {
                        if (!(File.Exists(Path.Combine(dir, file.File)))) return true;
                    }
                }
                return false;
            }
        }

        public string ReleaseNotes
        {
            get
            {
                // Checks run in order: download first, then whether the manifest named notes at
                // all.
                if (NeedsDownload) throw new IFirmwareSetDownloadRequiredExcepiton("You need to download file first");
                if (!HasReleaseNotes) throw new FileNotFoundException("This FWR doesn't have release notes");

                // Looks in the binary folder first, then in the temp folder, extracting the notes
                // into the temp folder only when neither holds them; the temp path is returned
                // after that call.
                FileInfo releaseNotes = new FileInfo(Path.Combine(Source.GetBinaryFolder(this), m_releaseNotesFileName));

                if (releaseNotes.Exists) return releaseNotes.FullName;

                releaseNotes = new FileInfo(Path.Combine(Source.GetTempFolder(this), m_releaseNotesFileName));

                if (!releaseNotes.Exists)
                {
                    ZipFileHandler.ExtractComponent(m_fwrCachedFile.FullName, m_releaseNotesFileName, releaseNotes.Directory.FullName);
                    releaseNotes.Refresh();
                }
                return releaseNotes.FullName;
            }
        }
        public bool HasReleaseNotes
        {
            get { return !string.IsNullOrEmpty(m_releaseNotesFileName); }
        }
        #endregion

        /// <summary>
        /// Test if the package supplies equirement for the device for all components in the package
        /// Model and serial number.
        /// </summary>
        public bool IsCompatible(IDeviceItem device)
        {
            // Returns false for a null device, where VerifyDevice would throw.
            if (device == null) return false;

            return VerifyDevice(device);
        }

        /// <summary>
        /// Test that the package has a component of the name and the device is compatible
        /// </summary>
        public string GetFirmwareBinary(string componentName, IDeviceItem device)
        {
            // Checks run in order: manifest read, then component name, then device support, then a
            // case-insensitive name search whose first match wins.
            if (!m_hasManifestBeenRead) throw new InvalidOperationException("ERROR : Package seems to be corrupted");

            if (string.IsNullOrEmpty(componentName))
            {
                throw new InvalidComponentNameExcepiton();
            }
            if (!VerifyDevice(device))
            {
                throw new UnsupportedDeviceException();
            }

            foreach (var fw in m_components)
            {
                if (string.Compare(fw.Name, componentName, true) == 0)
                {
                    return fw.GetCompatibleBinary(device);
                }
            }
            throw new InvalidComponentNameExcepiton();
        }

        public string GetPackagePath()
        {
            return m_fwrCachedFile.FullName;
        }

        public string PackageVersion
        {
            get
            {
                return (m_releaseVersion == null) ? string.Empty : m_releaseVersion;
            }
        }

        /// <summary>
        /// System packages always qualify. Other packages need a release version and at least one
        /// entry for the device in the map their compatible version selects; e.g. version 5,
        /// release "2.1" and a mapped ModelId give true.
        /// </summary>
        public bool IsValidPackageForDirectUpload(IDeviceItem device)
        {
            if (m_isSystemPack)
            {
                return true;
            }
            if ((!m_isSystemPack &&
                 4 < m_compatibleVersion && !String.IsNullOrEmpty(m_releaseVersion) &&
                 0 < m_modelId2VersionAndHwRevision.Get(device.ModelId).Count))
            {
                return true;
            }

            if ((!m_isSystemPack &&
                 m_compatibleVersion <= 4 &&
                 !String.IsNullOrEmpty(m_releaseVersion) &&
                 0 < m_model2VersionAndHwRevision.Get(device.ModelName).Count))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws on a null device. The first entry that lists the device's hardware revision
        /// decides, by way of the serial check; no such entry gives false.
        /// </summary>
        private bool VerifyDevice(IDeviceItem device)
        {
            if (device == null) throw new NullReferenceException();
            List<VersionAndHwRevision> devMods = null;
            if ((m_isSystemPack && 1 < m_compatibleVersion) || (!m_isSystemPack && 4 < m_compatibleVersion))
            {
                devMods = m_modelId2VersionAndHwRevision.Get(device.ModelId);
            }
            else 
            {
                 devMods = m_model2VersionAndHwRevision.Get(device.ModelName);
            }
            

            foreach (var devMod in devMods)
            {
                // A device with an empty hardware revision passes as soon as any entry lists
                // revisions, and the serial check is not run.
                if ((device.HardwareRevision == string.Empty) && (devMod.HWRevisionCount() > 0)) { return true; }
                if (!devMod.HasHwRevision(device.HardwareRevision)) continue;

                return ValidateSerialCompatibility(device);
            }
            return false;
        }

        private bool ValidateSerialCompatibility(IDeviceItem device)
        {
            // Passes when there are no conditions; otherwise the serial number must start with one
            // prefix, ignoring case, so "AB1" matches "ab123".
            if (m_serialNumbersCondition == null || m_serialNumbersCondition.Length == 0) return true;

            return m_serialNumbersCondition.Any(serial => device.SerialNumber.StartsWith(serial, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// On success it reads the manifest and logs any parse error instead of throwing. In every
        /// case it clears IsDownloading and raises NeedsDownload so bound views refresh.
        /// </summary>
        void FileDownloadedCallback(bool result, string message, string remoteFileName, string targetFileName)
        {
            if (result)
            {
                try
                {
                    ReadManifest(m_fwrCachedFile.FullName);
                }
                catch (Exception ex)
                {
                    Program.Log.LogLine("Failed to read manifest of " + m_fwrCachedFile.Name, LogMsgType.LogMsgError);
                    Program.Log.LogLine(ex);
                }
            }
            IsDownloading = false;
            NotifyPropertyChanged("NeedsDownload");
        }

        /// <summary>
        /// Lists the components compatible with the device. VerifyDevice runs first and throws for
        /// an unsupported device; an unread manifest gives an empty list, and an empty result
        /// throws for a release but is returned as is for a system package.
        /// </summary>
        public IEnumerable<IFirmwareComponent> CompatibleComponents(IDeviceItem device)
        {
            if (!VerifyDevice(device)) { throw new UnsupportedDeviceException(); }
            var  comps = new List<IFirmwareComponent>();
            if (!m_hasManifestBeenRead) { return comps; }
            
            foreach (FWRFirmwareComponent c in m_components)
            {
                if (c.IsCompatibleWith(device))
                {
                    comps.Add(c);
                }
            }
            if ((comps.Count == 0) && (!m_isSystemPack))
            {
                throw new UnsupportedDeviceException();
            }
            return comps;
        }

        void NotifyPropertyChanged(string propertyName)
        {
            // A null name raises nothing.
            if (propertyName == null) { return; };
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts the asynchronous download into the cache path with FileDownloadedCallback as the
        /// completion handler, then raises IsDownloading.
        /// </summary>
        public void Download(IDownloadManager manager)
        {
            if (manager == null) throw new NullReferenceException();
            IDownloadManagerDownloadCompleteHandler handler = FileDownloadedCallback;
            manager.DownloadFileAsync(m_fwrOriginalFile.AbsoluteUri,
                                      m_fwrCachedFile.FullName, handler);
            IsDownloading = true;
        }

        /// <summary>
        /// Unpacks the cached archive into the source's binary folder. Only ZipFileException turns
        /// into false; any other exception propagates.
        /// </summary>
        public bool Extract()
        {
            try
            {
                ZipFileHandler.ExtractAll(m_fwrCachedFile.FullName, Source.GetBinaryFolder(this));
            } 
            catch (ZipFileException)
            {
                return false;
            }
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;


        #region Interface declarations
        ICollection<IFirmwareComponent> IFirmwareSet.Components
        {
            // Returns a new list on every call, so changes to it leave the set's components as
            // they were.
            get { return m_components.Cast<IFirmwareComponent>().ToList(); }
        }

        bool IFirmwareSet.IsSuperPack
        {
            get { return m_isSystemPack; }
        }


        public bool Equals(IFirmwareSet other)
        {
            if (other == null) return false;
            FWRFirmwareSet realOther = other as FWRFirmwareSet;
            if (realOther == null) return false;
            // Uri's == operator compares addresses, not references, so two sets built from the
            // same source path and file name are equal; only FWRFirmwareSet instances can be
            // equal.
            return (this.m_fwrOriginalFile == realOther.m_fwrOriginalFile);
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as IFirmwareSet);
        }
        public override int GetHashCode()
        {
            // Built from the original URI alone, as Equals compares.
            return m_fwrOriginalFile.GetHashCode();
        }

        #endregion

    }
}
