/*
 * Loads updater settings from an XML file when it exists and keeps defaults otherwise: an empty
 * server list, binaries disabled, and debug printing set by whether a file named turnDebugLogsOn
 * exists. ProcessConfigFile streams through the XML with XmlReader. Inside each server_list
 * element it reads the selected, allow_binaries and display_full_firmware_config attributes and
 * collects server name/URL pairs. It hands a nested quick_serial_numbers element to
 * ProcessQuickSerialNumbers, which shares the same reader and stops at that element's end tag.
 * Parse errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GARTARO.FirmwareUpdater.Components__WPF_;
using GARTARO.FirmwareUpdater.Utilities;

namespace GARTARO.FirmwareUpdater.Config
{
    class ConfigFile
    {
        #region Constants

        private const string QUICK_SERIAL_LIST = "quick_serial_numbers";
        private const string SERIAL_NUMBER = "serialNumber";
        private const string VALUE_ATTRIBUTE = "value";
        private const string NAME_ATTRIBUTE = "name";

        #endregion //Constants

        #region Members

        private string m_selectedServerName;
        private List<KeyValuePair<string, string>> m_serversList;
        /// <summary>
        /// Filled only by ProcessQuickSerialNumbers, in file order; duplicates are kept.
        /// </summary>
        private readonly List<SerialNumberSelectorViewModel.SerialNumberData> m_quickSerialNumbers = new List<SerialNumberSelectorViewModel.SerialNumberData>();
        #endregion //Members

        public ConfigFile(string fileName)
        {
            this.ServersList = new List<KeyValuePair<string, string>>();
            this.EnableBinaries = false;
            // A relative path, so this checks the process's current working directory, not the
            // config file's folder.
            this.EnableDebugPrint = File.Exists("turnDebugLogsOn");

            if (File.Exists(fileName))
            {
                this.ProcessConfigFile(fileName);
            }
        }
        
        #region Public Properties
        
        public ICollection<KeyValuePair<string, string>> ServersList
        {
            get { return m_serversList; }
            // The cast makes any value other than a List throw InvalidCastException; only the
            // constructor assigns it.
            private set { m_serversList = (List<KeyValuePair<string, string>>)value; }
        }

        public bool EnableBinaries
        {
            get;
            private set;
        }

        public bool EnableDebugPrint
        {
            get;
            set;
        }
        
        public bool EnableFullDeviceDetailsDisplay
        {
            get;
            set;
        }

        public IEnumerable<SerialNumberSelectorViewModel.SerialNumberData> QuickAccessSerialNumbers
        {
            get { return this.m_quickSerialNumbers; }
        }

        public string SelectedServerName
        {
            get { return this.m_selectedServerName; }
        }
        
        #endregion //Public Properties
        
        private void ProcessConfigFile(string fileName)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;

                using (XmlReader reader = XmlReader.Create(fileName, settings))
                {
                    // The outer loop keeps reading after a server_list ends, so a second
                    // server_list appends more servers and can overwrite earlier attribute values.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "server_list")
                        {
                            // Moves the reader onto each attribute of server_list in turn; the
                            // Read that follows moves on to the element's children.
                            while (reader.MoveToNextAttribute())
                            {
                                switch (reader.Name)
                                {
                                    case "selected":
                                        this.m_selectedServerName = reader.Value;

                                        break;

                                    case "allow_binaries":
                                        bool isBinariesEnabled;

                                        // An unparsable value such as "yes" leaves EnableBinaries
                                        // unchanged, which is false on first use; bool.TryParse
                                        // accepts only true or false, ignoring case.
                                        if (!bool.TryParse(reader.Value, out isBinariesEnabled))
                                        {
                                            continue;
                                        }

                                        this.EnableBinaries = isBinariesEnabled;

                                        break;

                                    case "display_full_firmware_config":
                                        bool isFullConfigEnabled;

                                        if (bool.TryParse(reader.Value, out isFullConfigEnabled))
                                        {
                                            this.EnableFullDeviceDetailsDisplay = isFullConfigEnabled;
                                        }
                                        // A parsed true is reported as an error and reset, so the
                                        // config file can never turn this display on; false passes
                                        // silently.
                                        if (this.EnableFullDeviceDetailsDisplay)
                                        {
                                            Program.Log.LogLine("The attribute \"display_full_firmware_config\" is no longer allowed in config file.", LogMsgType.LogMsgError);
                                            this.EnableFullDeviceDetailsDisplay = false;
                                        }
                                        break;

                                    default:
                                        continue;
                                }
                            }

                            // Reads the children of server_list until its end tag; other elements
                            // and text at this level are skipped.
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "server")
                                {
                                    // For <server name="A">X</server> the pair (A, X) is added;
                                    // only the name attribute is read.
                                    string serverName = "";
                                    string serverURL = "";
                                    while (reader.MoveToNextAttribute())
                                    {
                                        switch (reader.Name)
                                        {
                                            case "name":
                                                serverName = reader.Value;
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    while (reader.Read())
                                    {
                                        // If several text nodes occur before </server>, the last
                                        // one becomes the URL.
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            serverURL = reader.Value;
                                        }
                                        else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "server")
                                        {
                                            break;
                                        }
                                    }
                                    // A server missing a name or URL is dropped without logging.
                                    if (!string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(serverURL) && this.ServersList != null)
                                    {
                                        this.ServersList.Add(new KeyValuePair<string, string>(serverName, serverURL));
                                    }
                                }
                                else if (reader.NodeType == XmlNodeType.Element && reader.Name == QUICK_SERIAL_LIST)
                                {
                                    // Leaves the reader on </quick_serial_numbers>, so the next
                                    // Read continues after the list.
                                    this.ProcessQuickSerialNumbers(reader);
                                }
                                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "server_list")
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches any exception from opening or reading, such as malformed XML; values
                // parsed up to that point stay set.
                Program.Log.LogLine("Error while processing config file", LogMsgType.LogMsgError);
                Program.Log.LogLine(e);
            }
        }

        /// <summary>
        /// Expects the reader on the opening quick_serial_numbers tag. A self-closing list has no
        /// end tag, so it returns at once instead of reading on past it; otherwise it scans
        /// descendants until the matching end tag.
        /// </summary>
        private void ProcessQuickSerialNumbers(XmlReader reader)
        {
            if (reader.NodeType != XmlNodeType.Element || reader.Name != QUICK_SERIAL_LIST || reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == QUICK_SERIAL_LIST)
                {
                    break;
                }

                // Other nodes are passed over; a serialNumber element is taken at any depth inside
                // the list.
                if (reader.NodeType != XmlNodeType.Element || reader.Name != SERIAL_NUMBER)
                {
                    continue;
                }

                string serialName = null, serialValue = null;

                while (reader.MoveToNextAttribute())
                {
                    switch (reader.Name)
                    {
                        case NAME_ATTRIBUTE:
                            serialName = reader.Value;
                            break;
                        case VALUE_ATTRIBUTE:
                            serialValue = reader.Value;
                            break;
                    }
                }

                // Entries lacking either attribute, or with an empty one, are skipped silently.
                if (string.IsNullOrEmpty(serialName) || string.IsNullOrEmpty(serialValue))
                {
                    continue;
                }

                // Passes the value before the name.
                this.m_quickSerialNumbers.Add(new SerialNumberSelectorViewModel.SerialNumberData(serialValue, serialName));
            }
        }
    }
}
