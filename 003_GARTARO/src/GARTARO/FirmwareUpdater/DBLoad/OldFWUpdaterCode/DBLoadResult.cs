/*
 * Parses the text lines printed by a DBLoad tool run into a result that records success and
 * connection state, device identity, calibration dates, progress and per-component firmware
 * versions. The caller passes each output line to InterpretOutput. That method tries the known
 * line patterns in a fixed order, stores what the first match carries and stops. Component
 * versions go into a ResultConfig list that is created on first use and cleared when the tool
 * reports verified new code. The tool version is kept in a static shared by all instances, and
 * Equals and the implicit bool conversion let callers compare or test results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GARTARO.FirmwareUpdater.Utilities;

namespace GARTARO.FirmwareUpdater.DBLoad.OldFWUpdaterCode
{

    public class DBLoadResult
    {
        #region Variables

        string serialnumber;
        private string m_firmwarePackageVersion = string.Empty;
        private bool m_isFirmwarePackageSupported;
        /// <summary>
        /// Static, so the value is shared by every instance and is overwritten whenever any
        /// instance reads a version line.
        /// </summary>
        private static string dbLoadVersion = "Unknown";
        private const string c_firmwarePackageComponentName = "FIRMWARE";

        /// <summary>
        /// Raw transcript: InterpretOutput appends every line here, empty lines included, each
        /// followed by CRLF.
        /// </summary>
        string message;

        string errorMessage;
        // variables for CalibrationDialog
        DateTime calDate;
        /// <summary>
        /// Stays DateTime.MinValue until a CALIB_FILE line is parsed, and calDate likewise until a
        /// CALIB_DATE line.
        /// </summary>
        DateTime fileCalDate;
        string fileCalSerial;
        string manufacturer;
        string model;
        uint modelId;
        string mount;

        /// <summary>
        /// Gates both the debug trace of every line and the info-level log in LogDBLoadOutputLine.
        /// </summary>
        bool m_logOutput = true;

        /// <summary>
        /// Together with connected, this starts true in the constructor. Inside this class only the
        /// no-device line sets them false; Success can also be set from outside.
        /// </summary>
        bool success;
        bool connected;

        /// <summary>
        /// Backing field for Config, created on first access so Equals and InterpretOutput never
        /// see null.
        /// </summary>
        ResultConfig config;

        #endregion

        // static holder of DBload version
        public static string DBLoadVersion
        {
            get { return dbLoadVersion; }

            private set { dbLoadVersion = value; }
        }

        /// <summary>
        /// Last percentage from a PROGRESS line. It stays unchanged when the digits are missing or
        /// overflow an int.
        /// </summary>
        public int OperationProgress { get; set; }

        /// <summary>
        /// Set only by a REQUEST line whose text is exactly REBOOT, and never reset by this class.
        /// </summary>
        public bool RestartRequested { get; private set; }

        /// <summary>
        /// Becomes true, and stays true, once a FIRMWARE line is seen.
        /// </summary>
        public bool IsFirmwarePackageSupported
        {
            get { return m_isFirmwarePackageSupported; }
        }

        public string FirmwarePackageVersion
        {
            get { return m_firmwarePackageVersion; }
        }

        public string FirmwarePackageComponentName
        {
            get { return c_firmwarePackageComponentName; }
        }

        //--------------------------------------------------------
        #region Public Methods

        public DBLoadResult()
        {
            // A fresh result counts as successful and connected until output says otherwise.
            success = true;
            connected = true;
        }

        #endregion

        //--------------------------------------------------------
        #region Public properties

        public DateTime CalDate
        {
            get { return calDate; }
        }

        public DateTime FileCalDate
        {
            get { return fileCalDate; }
        }

        public string FileCalSerial
        {
            get { return fileCalSerial; }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
        }

        public bool Connected
        {
            get { return connected; }
        }

        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        /// <summary>
        /// Lets callers write if (result). A null reference gives false instead of throwing.
        /// </summary>
        public static implicit operator bool(DBLoadResult eval)
        {
            if (eval == null)
            {
                return false;
            }
            else
            {
                return eval.Success;
            }
        }

        public string SerialNumber
        {
            get { return serialnumber; }
        }

        public string Mount
        {
            get { return mount; }
            set { mount = value; }
        }

        public string Model
        {
            get { return model; }
            set { model = value; }
        }

        public uint ModelId
        {
            get { return modelId; }
            set { modelId = value; }
        }

        public string Manufacturer
        {
            get { return manufacturer; }
            set { manufacturer = value; }
        }

        public string Message
        {
            // The field always holds text once InterpretOutput has run, because every line adds at
            // least a CRLF. The placeholder therefore only appears before any line was fed in or
            // after an empty assignment.
            get
            {
                if (string.IsNullOrEmpty(message))
                {
                    return "null message";
                }
                else
                {
                    return message;
                }
            }
            set
            {
                message = value;
            }

        }
        #endregion

        //--------------------------------------------------------
        #region Regular Expressions

        static readonly Regex Version = new Regex(@"DBLoad Version (?'message'.*)");
        /// <summary>
        /// The [\w\s]* captures stop at the first character that is neither a word character nor
        /// whitespace. For example, "#Error: Timeout on port 3." captures "Timeout on port 3".
        /// </summary>
        static readonly Regex Info = new Regex(@"#INFO: (?'message'[\w\s]*)");
        static readonly Regex Warning = new Regex(@"#WARNING: (?'message'[\w\s]*)");
        static readonly Regex ErrorExp = new Regex(@"#Error: (?'message'[\w\s]*)");
        /// <summary>
        /// Compared as a whole string, not as a pattern, so extra spaces or text on the line make
        /// it miss.
        /// </summary>
        static readonly string NoDevice = "#INFO: No device found.";
        static readonly Regex Progress = new Regex(@"#PROGRESS: (?'percent'[\d]*)");
        static readonly Regex Result = new Regex(@"#RESULT: (?'message'[\w\s]*)");

        /// <summary>
        /// These identity patterns capture everything after the tag, including punctuation.
        /// </summary>
        static readonly Regex SerialRegexp = new Regex(@"#SERIAL: (?'message'.*)");
        static readonly Regex ModelRegexp = new Regex(@"#MODEL: (?'message'.*)");
        static readonly Regex ModelIdRegexp = new Regex(@"#MODEL_ID: (?'message'.*)");
        static readonly Regex ManufacturerRegexp = new Regex(@"#MANUFACTURER: (?'message'.*)");
        static readonly Regex MountRegexp = new Regex(@"#MOUNT: (?'message'.*)");

        // versions and versions names
        static readonly Regex FIRMWARE = new Regex(@"#FIRMWARE: (?'Version'[\w\.]*)");
        static readonly Regex MAIN = new Regex(@"#MAIN: (?'Version'[\w\.]*)");
        static readonly Regex BOOT = new Regex(@"#BOOT: (?'Version'[\w\.]*)");
        static readonly Regex FPGA = new Regex(@"#FPGA: (?'Version'[\w\.]*)");
        static readonly Regex CPLD = new Regex(@"#CPLD: (?'Version'[\w\.]*)");
        static readonly Regex DPLD = new Regex(@"#DPLD: (?'Version'[\w\.]*)");
        static readonly Regex PAVR = new Regex(@"#PAVR: (?'Version'[\w\.]*)");
        static readonly Regex UIFC = new Regex(@"#UIFC: (?'Version'[\w\.]*)");
        static readonly Regex UAVR = new Regex(@"#UAVR: (?'Version'[\w\.]*)");
        static readonly Regex TGEN = new Regex(@"#TGEN: (?'Version'[\w\.]*)");

        static readonly Regex CalDateRegExp = new Regex(@"#CALIB_DATE: (?'UnixTime'[0-9]*)");
        /// <summary>
        /// Expects a serial, a comma, one whitespace character and then seconds, as in
        /// "#CALIB_FILE: AB12, 1600000000".
        /// </summary>
        static readonly Regex FileCalInfoRegExp = new Regex(@"#CALIB_FILE: (?'Serial'[\w]*),\s(?'UnixTime'[0-9]*)");

        /// <summary>
        /// The capture needs at least one character after the tag and then takes the rest of the
        /// line.
        /// </summary>
        static readonly Regex Request = new Regex(@"#REQUEST: (?'message'[\w\s].*)");

        #endregion

        #region Implementation

        protected String m_status = "";

        #region Public Methods and properties

        /// <summary>
        /// Chains to the parameterless constructor first, so success and connected are still set to
        /// true.
        /// </summary>
        public DBLoadResult(bool logOutput)
            : this()
        {
            this.LogOutput = logOutput;
        }

        #endregion

        #region Private Properties

        private bool LogOutput
        {
            get { return m_logOutput; }
            set { m_logOutput = value; }
        }

        public string StatusInfo
        {
            get { return m_status; }
            private set { m_status = value; }
        }

        #endregion

        #endregion  // Implementation

        /// <summary>
        /// The checks run in order: null, then Success, then mount by ordinal string equality. If
        /// both results are disconnected they count as equal regardless of firmware versions.
        /// Otherwise the two version lists must match. Serial number and model are not compared.
        /// </summary>
        public bool Equals(DBLoadResult Other)
        {
            if (Other == null)
            {
                return false;
            }

            //---------------------------

            if (this.Success != Other.Success)
            {
                return false;
            }

            if (this.mount != Other.mount)
            {
                return false;
            }

            if (!this.connected && !Other.connected)
            {
                return true;
            }

            // Config creates an empty list on demand for both sides, so two results without
            // version lines match.
            if (!this.Config.Matches(Other.Config))
            {
                return false;
            }

            return true;
        }

        #region Results Config

        /// <summary>
        /// Holds the component-type and version pairs that InterpretOutput collects. Types are
        /// compared case-insensitively throughout.
        /// </summary>
        internal class ResultConfig
        {
            /// <summary>
            /// This is a struct, so an element read from the list is a copy. Replace has to write
            /// the copy back.
            /// </summary>
            internal struct FirmwareInfo
            {
                public string Type;
                public string Version;

                public FirmwareInfo(string type, string version)
                {
                    this.Type = type;
                    this.Version = version;
                }
            }

            readonly List<FirmwareInfo> m_firmwareVersions;

            internal IEnumerable<FirmwareInfo> FullConfig
            {
                // Returns a new list, so callers cannot add to or reorder the internal one.
                get { return new List<FirmwareInfo>(m_firmwareVersions); }
            }

            public ResultConfig()
            {
                this.m_firmwareVersions = new List<FirmwareInfo>();
            }

            /// <summary>
            /// Updates the version of each entry whose type matches ignoring case, and keeps the
            /// stored type spelling. Only when nothing matches is a new entry added, with the type
            /// in upper case. Null type or version is stored as an empty string.
            /// </summary>
            public void Replace(string type, string version)
            {
                if (type == null)
                {
                    type = string.Empty;
                };
                if (version == null)
                {
                    version = string.Empty;
                }

                var alreadySet = false;
                for (var i = 0; i < this.m_firmwareVersions.Count; ++i)
                {
                    var firmware = this.m_firmwareVersions[i];
                    if (string.Compare(firmware.Type, type, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        firmware.Version = version;
                        // Without this write-back the change would be lost, because firmware is a
                        // copy of the struct.
                        this.m_firmwareVersions[i] = firmware;

                        alreadySet = true;
                    }
                }

                if (!alreadySet)
                {
                    this.m_firmwareVersions.Add(new FirmwareInfo(type.ToUpper(), version));
                }
            }

            /// <summary>
            /// Looks up the first entry whose type matches ignoring case. An unknown or null type
            /// gives a DBUpVersion built from an empty string.
            /// </summary>
            public DBUpVersion GetVersion(string type)
            {
                if (type == null)
                {
                    type = string.Empty;
                }

                foreach (var firmware in this.m_firmwareVersions)
                {
                    if (string.Compare(firmware.Type, type, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return new DBUpVersion(firmware.Version);

                    }
                }

                return new DBUpVersion( string.Empty);
            }


          

            /// <summary>
            /// Both lists must have the same count. Every type in this list must also appear in the
            /// other with a version equal ignoring case. For example, {MAIN 1.2a, BOOT 3} matches
            /// {boot 3, main 1.2A} but not {MAIN 1.2a, FPGA 3}.
            /// </summary>
            public bool Matches(ResultConfig other)
            {
                if (other == null)
                {
                    return false;
                }

                if (this.m_firmwareVersions.Count != other.m_firmwareVersions.Count)
                {
                    return false;
                }

                foreach (var thisVersion in this.m_firmwareVersions)
                {
                    var typeFound = false;

                    foreach (var otherVersion in other.m_firmwareVersions)
                    {
                        // The third argument true makes this comparison culture-sensitive and
                        // case-insensitive.
                        if (string.Compare(otherVersion.Type, thisVersion.Type, true) == 0)
                        {
                            if (string.Compare(otherVersion.Version, thisVersion.Version, true) != 0)
                            {
                                return false;
                            }
                            typeFound = true;
                            break;
                        }
                    }

                    if (!typeFound)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Called when the tool reports verified new code, so versions printed afterwards start
            /// a fresh list.
            /// </summary>
            public void Clear()
            {
                this.m_firmwareVersions.Clear();
            }
        }

        internal ResultConfig Config
        {
            get
            {
                if (this.config == null)
                {
                    this.config = new ResultConfig();
                }
                return this.config;
            }

            set
            {
                this.config = value;
            }
        }

        /// <summary>
        /// Convenience pass-through. It creates the config on first use, so it returns the
        /// empty-string version when no lines were read.
        /// </summary>
        public DBUpVersion GetVersion(string type)
        {
            return this.Config.GetVersion(type);
        }

        #endregion

        /// <summary>
        /// Handles one line of tool output. The order of checks matters: the exact no-device text
        /// is tested before the general INFO pattern, which would also match it. The patterns are
        /// not anchored, so each can match anywhere in the line. A line that fits no pattern is
        /// only written to the debug log.
        /// </summary>
        public void InterpretOutput(string outputLine)
        {
            // Appended before the empty check, so blank lines still add a CRLF to the transcript.
            message += outputLine + "\r\n";

            if (string.IsNullOrEmpty(outputLine))
            {
                return;
            }


            if (this.LogOutput)
            {
                Program.Log.LogLine("DBLoad: Interpreting line: " + outputLine, LogMsgType.LogMsgDebug);
            }

            if (NoDevice.Equals(outputLine))
            {
                success = false;
                connected = false;
                // The getter returns the accumulated transcript here, so the no-device text is
                // appended after the line already added above.
                this.Message += NoDevice;
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            var match = Version.Match(outputLine);
            if (match.Success)
            {
                DBLoadVersion = match.Groups["message"].Value;
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = Progress.Match(outputLine);
            if (match.Success)
            {
                int percent = 0;
                if (int.TryParse(match.Groups["percent"].Value, out percent))
                {
                    this.OperationProgress = percent;
                }
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = Info.Match(outputLine);
            if (match.Success)
            {
                // The message capture ends at the first period, so the rest of the line from the
                // message on is compared.
                if (outputLine.Substring(match.Groups["message"].Index).ToLower().Equals("success. new code verified."))
                {
                    // Discarding the old versions lets later component lines describe only the
                    // newly written code.
                    this.Config.Clear();
                }
                // Only the captured part is kept, ending at the first punctuation character.
                this.StatusInfo = match.Groups["message"].Value;
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = ManufacturerRegexp.Match(outputLine);
            if (match.Success)
            {
                // Manufacturer, model, mount and a non-zero model id are stored without the
                // info-level log line.
                Manufacturer = match.Groups["message"].Value;
                return;
            }

            match = ModelRegexp.Match(outputLine);
            if (match.Success)
            {
                Model = match.Groups["message"].Value;
                return;
            }

            match = ModelIdRegexp.Match(outputLine);
            if (match.Success)
            {
                // The value is read as hexadecimal. For example, "1A" gives 26 and "0" gives 0. A
                // zero is logged and not stored, so an earlier non-zero id survives.
                var modelid = Convert.ToUInt32(match.Groups["message"].Value, 16);
                if (modelid != 0)
                {
                    ModelId = modelid;
                }
                else
                {
                    this.LogDBLoadOutputLine(outputLine);
                }
                return;
            }

            match = MountRegexp.Match(outputLine);
            if (match.Success)
            {
                Mount = match.Groups["message"].Value;
                return;
            }


            match = FIRMWARE.Match(outputLine);
            if (match.Success)
            {
                // The package version lives outside the component list and is not compared by
                // Equals.
                m_firmwarePackageVersion = match.Groups["Version"].Value;
                m_isFirmwarePackageSupported = true;
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = MAIN.Match(outputLine);
            if (match.Success)
            {
                // Each component line replaces any earlier version of the same type, so repeated
                // reports keep only the last value.
                this.Config.Replace("MAIN", match.Groups["Version"].Value);
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = BOOT.Match(outputLine);
            if (match.Success)
            {
                this.Config.Replace("BOOT", match.Groups["Version"].Value);
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = FPGA.Match(outputLine);
            if (match.Success)
            {
                this.Config.Replace("FPGA", match.Groups["Version"].Value);
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = CPLD.Match(outputLine);
            if (match.Success)
            {
                this.Config.Replace("CPLD", match.Groups["Version"].Value);
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = DPLD.Match(outputLine);
            if (match.Success)
            {
                this.Config.Replace("DPLD", match.Groups["Version"].Value);
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = PAVR.Match(outputLine);
            if (match.Success)
            {
                this.Config.Replace("PAVR", match.Groups["Version"].Value);
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = UIFC.Match(outputLine);
            if (match.Success)
            {
                this.Config.Replace("UIFC", match.Groups["Version"].Value);
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = UAVR.Match(outputLine);
            if (match.Success)
            {
                this.Config.Replace("UAVR", match.Groups["Version"].Value);
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = TGEN.Match(outputLine);
            if (match.Success)
            {
                this.Config.Replace("TGEN", match.Groups["Version"].Value);
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = SerialRegexp.Match(outputLine);
            if (match.Success)
            {
                // Stored verbatim and used by GetHashCode, but not by Equals.
                serialnumber = match.Groups["message"].Value;
                this.LogDBLoadOutputLine(outputLine);
                return;
            }
            match = ErrorExp.Match(outputLine);
            if (match.Success)
            {
                errorMessage = match.Groups["message"].Value;
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = CalDateRegExp.Match(outputLine);
            if (match.Success)
            {
                // The capture may be empty, and Int32.Parse then throws a FormatException out of
                // this method.
                string unixtime = match.Groups["UnixTime"].Value;
                // init calDate with 0, otherwise we'll get years like 2080 when it's not set correctly later...
                calDate = new DateTime(1970, 01, 01, 0, 0, 0, 0);
                //UNIX Time - Zero hour, as set by Unix is midnight of January 1, 1970, UTC. 
                calDate = calDate.AddSeconds(Int32.Parse(unixtime));
                // For example, a value of 86400 gives midnight of 2 January 1970. The DateTime has
                // Unspecified kind.
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = FileCalInfoRegExp.Match(outputLine);
            if (match.Success)
            {
                string unixtime = match.Groups["UnixTime"].Value;
                // The serial capture stops at the comma, and the seconds are converted the same
                // way as for CALIB_DATE.
                this.fileCalSerial = match.Groups["Serial"].Value;
                // init calDate with 0, otherwise we'll get years like 2080 when it's not set correctly later...
                this.fileCalDate = new DateTime(1970, 01, 01, 0, 0, 0, 0);
                //UNIX Time - Zero hour, as set by Unix is midnight of January 1, 1970, UTC. 
                this.fileCalDate = this.fileCalDate.AddSeconds(Int32.Parse(unixtime));

                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            match = Request.Match(outputLine);
            if (match.Success)
            {
                var request = match.Groups["message"].Value;
                // Compared case-sensitively against the whole rest of the line, so "reboot" or
                // "REBOOT now" does not set the flag.
                if (request == "REBOOT")
                {
                    this.RestartRequested = true;
                }
                this.LogDBLoadOutputLine(outputLine);
                return;
            }

            if (this.LogOutput)
            {
                Program.Log.LogLine(@"Unknown DBLoad output: " + outputLine, LogMsgType.LogMsgDebug);
            }
        }

        /// <summary>
        /// Used for the recognised lines. It logs at info level, while the line trace above logs at
        /// debug level.
        /// </summary>
        private void LogDBLoadOutputLine(string Line)
        {
            if (this.LogOutput)
            {
                Program.Log.LogLine("DBLoad: " + Line, LogMsgType.LogMsgInfo, true);
            }
        }

        #region System.Object methods

        public override int GetHashCode()
        {
            // Combines Success, Connected and the serial number with XOR. A null serial
            // contributes zero.
            return this.Success.GetHashCode() ^ this.Connected.GetHashCode() ^ (this.SerialNumber == null ? 0 : this.SerialNumber.GetHashCode());
        }

        #endregion
    }
}
