/*
 * Runs the DBLoad.exe tool as a hidden child process with all three streams redirected, and turns
 * its output into a DBLoadResult. Each public operation builds an argument string, quoting paths
 * with QuoteArgument, and hands it to DBLoadExecute. That method prefixes "-child" and serialises
 * runs on one static lock shared by every wrapper. It feeds each standard-output line to
 * DBLoadResult.InterpretOutput, raising the message and progress events when those values change,
 * logs standard-error lines, and sets Success from the exit code. DBUpVersion parses strings such
 * as "1.2.3b4" and orders them field by field.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using GARTARO.FirmwareUpdater.Utilities;

namespace GARTARO.FirmwareUpdater.DBLoad.OldFWUpdaterCode
{
    public delegate void OperationProgressChangedHandler(int Progress);
    public delegate void OperationMessageChangedHandler(string Message);

    public class DBLoadWrapper
    {
        /// <summary>
        /// Reused for every run of this instance; only Arguments changes between calls.
        /// </summary>
        ProcessStartInfo DBLoad;

        #region Events
        public event OperationProgressChangedHandler OperationProgressChanged;
        public event OperationMessageChangedHandler OperationMessageChanged;
        #endregion


        public DBLoadWrapper()
        {
            DBLoad = new ProcessStartInfo("DBLoad.exe");
            DBLoad.RedirectStandardOutput = true;
            DBLoad.RedirectStandardError = true;
            DBLoad.RedirectStandardInput = true;
            DBLoad.UseShellExecute = false;
            DBLoad.CreateNoWindow = true;
        }
        ~DBLoadWrapper()
        {
        }

        private bool m_logOutput = false;
        public bool LogOutput
        {
            get { return m_logOutput; }
            set { m_logOutput = value; }
        }

        public DBLoadResult GetInfo()
        {
            // With no arguments the command line is just "-child ", which the tool answers with
            // the current device information.
            return DBLoadExecute("");
        }
        public DBLoadResult GetFileInfo(string FileName)
        {
            return DBLoadExecute("-calib " + QuoteArgument(FileName) + " -fileinfo");
        }
        public DBLoadResult BackupCalib(string BackupPath)
        {
            return DBLoadExecute("-calib -backup " + QuoteArgument(BackupPath));
        }

       
        /// <summary>
        /// Static, so runs from all wrappers, including a polling listener and an upload, wait for
        /// each other. C# lock is reentrant, so a caller holding LockMonitor can still call the
        /// methods below on the same thread.
        /// </summary>
        static object Busy = new object();
        /// <summary>
        /// Returns an object that can used for locking access to the dbload.
        /// </summary>
        public object LockMonitor
        {
            get { return Busy; }
        }


        public DBLoadResult Upload(string Type, string Filename)
        {
            // Example: Type "fw" and file C:\a.bin give the arguments -child  -fw "C:\a.bin".
            return DBLoadExecute(" -" + Type + " " + QuoteArgument(Filename));
        }

        /// <summary>
        /// Quotes a value so the child's command-line parser reads it back as one argument.
        /// Backslashes are counted and written only once the next character shows whether they
        /// precede a quote. An empty value becomes "" so the argument keeps its place.
        /// </summary>
        private static string QuoteArgument(string Value)
        {
            if (string.IsNullOrEmpty(Value))
                return "\"\"";

            StringBuilder Quoted = new StringBuilder("\"");
            int Backslashes = 0;
            foreach (char C in Value)
            {
                if (C == '\\')
                {
                    Backslashes++;
                }
                else if (C == '"')
                {
                    // Backslashes before a quote are doubled, plus one to escape the quote itself:
                    // a\"b becomes "a\\\"b".
                    Quoted.Append('\\', Backslashes * 2 + 1);
                    Quoted.Append('"');
                    Backslashes = 0;
                }
                else
                {
                    Quoted.Append('\\', Backslashes);
                    Quoted.Append(C);
                    Backslashes = 0;
                }
            }
            // Trailing backslashes are doubled so the closing quote is not escaped: C:\dir\
            // becomes "C:\dir\\".
            Quoted.Append('\\', Backslashes * 2);
            Quoted.Append('"');
            return Quoted.ToString();
        }

        private DBLoadResult DBLoadExecute(string DBLoadArguments)
        {
            DBLoadArguments = "-child " + DBLoadArguments;

            if (LogOutput)
            {
                Program.Log.LogLine("DBLoad: Executing:" + DBLoadArguments, LogMsgType.LogMsgDebug);
                Program.Log.LogLine("DBLoad: Waiting for UpdateMutex: " + DBLoadArguments, LogMsgType.LogMsgDebug);
            }

            DBLoadResult Result = new DBLoadResult(LogOutput);
            //Only 1 instance of dbload.exe can be active at a time
            lock (Busy)
            {
                if (LogOutput)
                {
                    Program.Log.LogLine("DBLoad: UpdateMutex acquired: " + DBLoadArguments, LogMsgType.LogMsgDebug);
                }

                // Set inside the lock so two threads sharing this wrapper cannot overwrite each
                // other's arguments between assignment and Process.Start.
                DBLoad.Arguments = DBLoadArguments;
                using (Process P = Process.Start(DBLoad))
                {
                    // Standard error is read as it comes, so a child that fills that pipe cannot
                    // stall standard output.
                    P.ErrorDataReceived += LogErrorLine;
                    P.BeginErrorReadLine();

                    // ReadLine returns null only at end of stream, so the first pass normally
                    // blocks until the child closes standard output. The loop and the extra call
                    // pick up anything still buffered once the process has exited.
                    while (!P.HasExited)
                    {
                        ReadProcessOutput(P, Result);
                    }
                    ReadProcessOutput(P, Result); //Read remaining messages
                    // Waits for the last error lines as well.
                    P.WaitForExit();
                    // Forced to 100 whether or not the run succeeded; only a zero exit code marks
                    // success.
                    Result.OperationProgress = 100;
                    if (P.ExitCode == 0)
                        Result.Success = true;
                    else
                        Result.Success = false;
                }
            }

            if (LogOutput)
            {
                Program.Log.LogLine("DBLoad: UpdateMutex Released: " + DBLoadArguments, LogMsgType.LogMsgDebug);
            }
            return Result;
        }

        private void ReadProcessOutput(Process DBLoadProcess, DBLoadResult Result)
        {
            for (string Line = DBLoadProcess.StandardOutput.ReadLine(); Line != null; Line = DBLoadProcess.StandardOutput.ReadLine())
            {
                // Snapshots taken before each line so the events fire only on real changes. They
                // are raised synchronously on the thread running DBLoadExecute, which still holds
                // the lock.
                int Progress = Result.OperationProgress;
                string Message = Result.StatusInfo;

                Result.InterpretOutput(Line);

                if (Message != Result.StatusInfo && OperationMessageChanged != null)
                {
                    OperationMessageChanged(Result.StatusInfo);
                }
                if (Progress != Result.OperationProgress && OperationProgressChanged != null)
                {
                    OperationProgressChanged(Result.OperationProgress);
                }

            }
        }

        private void LogErrorLine(object sender, DataReceivedEventArgs e)
        {
            string ErrLine = e.Data;
            // Runs on a thread-pool thread; a null Data marks the end of the stream, and blank
            // lines are skipped as well.
            if (!string.IsNullOrEmpty(ErrLine))
            {
                Program.Log.LogLine("DBLoad Error: " + ErrLine, LogMsgType.LogMsgError);
            }
        }

        internal DBLoadResult UploadCalib(string Path)
        {
            return DBLoadExecute("-calib " + QuoteArgument(Path));
        }
    }


    public class DBUpVersion
    {
        /// <summary>
        /// All fields zero, the same value that a null, empty or "none" string parses to.
        /// </summary>
        public static readonly DBUpVersion Zero = new DBUpVersion();

        private enum VersionLetter
        {
            /// <summary>
            /// The order of these members sets the comparison rank d &lt; a &lt; b &lt; f. Zero,
            /// meaning no letter, ranks below all of them.
            /// </summary>
            d = 1,
            a,
            b,
            f
        }

        private VersionLetter Letter;
        private int first,
                    second,
                    third,
                    fifth;
        public DBUpVersion(string Version) : this()
        {
            if (string.IsNullOrEmpty(Version))
                return;
            if (Version.ToLower().Equals("none"))
                return;
            
            // The pattern is not anchored, so the first match anywhere in the string is used. If
            // nothing matches, every group is empty and all fields stay zero; for example "1.2f"
            // gives 1, 2, 0, f, 0.
            System.Text.RegularExpressions.Regex regVersion = new System.Text.RegularExpressions.Regex(@"(?'first'\d+)\.(?'second'\d+)(\.(?'third'\d+))?(?'letter'[dabf])?(?'fifth'\d+)?");

            System.Text.RegularExpressions.Match M = regVersion.Match(Version);


            

            try
            {
                fifth = string.IsNullOrEmpty(M.Groups["fifth"].Value) ? 0 : int.Parse(M.Groups["fifth"].Value);
                Letter = string.IsNullOrEmpty(M.Groups["letter"].Value) ? 0 : (VersionLetter)Enum.Parse(typeof(VersionLetter), M.Groups["letter"].Value);
                third = string.IsNullOrEmpty(M.Groups["third"].Value) ? 0 : int.Parse(M.Groups["third"].Value);
                second = string.IsNullOrEmpty(M.Groups["second"].Value) ? 0 : int.Parse(M.Groups["second"].Value);
                first = string.IsNullOrEmpty(M.Groups["first"].Value) ? 0 : int.Parse(M.Groups["first"].Value);
            }
            catch (FormatException e)
            {
                throw new FormatException("Invalid Version format", e);
            }
        }

        private DBUpVersion()
        {
            first = second = third = fifth = 0;
            Letter = 0;
        }

        /// <summary>
        /// Compares first, second, third, letter and fifth in turn; the first field that differs
        /// decides. A null operand ranks below every version.
        /// </summary>
        public static bool operator >(DBUpVersion Left, DBUpVersion Right)
        {
            if ((null == Left) && (null == Right)) //They're both equal, so L > R is false
                return false;
            else if (null == Left)
                return false;
            else if (null == Right)
                return true; //null is lower than anything

            if (Left.first > Right.first)
                return true;
            else if (Right.first > Left.first)
                return false;

            if (Left.second > Right.second)
                return true;
            else if (Right.second > Left.second)
                return false;

            if (Left.third > Right.third)
                return true;
            else if (Right.third > Left.third)
                return false;

            if (Left.Letter > Right.Letter)
                return true;
            else if (Right.Letter > Left.Letter)
                return false;

            if (Left.fifth > Right.fifth)
                return true;

            return false;
        }
        public static bool operator <(DBUpVersion Left, DBUpVersion Right)
        {
            if ((null == Left) && (null == Right)) //They're both equal, so L < R is false
                return false;
            else if (null == Left)
                return true; //null is lower than anything
            else if (null == Right)
                return false;

            if (Left.first < Right.first)
                return true;
            else if (Right.first < Left.first)
                return false;

            if (Left.second < Right.second)
                return true;
            else if (Right.second < Left.second)
                return false;

            if (Left.third < Right.third)
                return true;
            else if (Right.third < Left.third)
                return false;

            if (Left.Letter < Right.Letter)
                return true;
            else if (Right.Letter < Left.Letter)
                return false;

            if (Left.fifth < Right.fifth)
                return true;

            return false;
        }
        /// <summary>
        /// Defined by negating &lt;, so this stays consistent with the null rules above, including
        /// null &gt;= null being true.
        /// </summary>
        public static bool operator >=(DBUpVersion Left, DBUpVersion Right)
        {
            return !(Left < Right);
        }
        public static bool operator <=(DBUpVersion Left, DBUpVersion Right)
        {
            return !(Left > Right);
        }

        public static bool operator ==(DBUpVersion Left, DBUpVersion Right)
        {
            if (ReferenceEquals(null, Left))
            {
                if (ReferenceEquals(null, Right))
                    return true;
                else
                    return false;
            }
            else if (ReferenceEquals(null, Right))
                return false;


            // Omitted parts parse as zero, so "1.2" and "1.2.0" are equal.
            if ((Left.first != Right.first) || (Left.second != Right.second) ||
                (Left.third != Right.third) || (Left.Letter != Right.Letter) ||
                (Left.fifth != Right.fifth))
                return false;
            return true;
        }
        public static bool operator !=(DBUpVersion Left, DBUpVersion Right)
        {
            return !(Left == Right);
        }

        /// <summary>
        /// Zero third, letter and fifth parts are left out: 1.2.0 with letter f becomes "1.2f". A
        /// null version becomes "".
        /// </summary>
        public static implicit operator string(DBUpVersion V)
        {
            if (null == V)
                return "";
            string Ver = V.first.ToString() + "." + V.second.ToString();
            if (V.third != 0)
                Ver += "." + V.third.ToString();
            if (V.Letter != 0)
                Ver += V.Letter;
            if (V.fifth != 0)
                Ver += V.fifth;

            return Ver;
        }

        public override int GetHashCode()
        {
            // XOR of the same fields that == compares, so equal versions always share a hash code.
            return first.GetHashCode() ^ second.GetHashCode() ^ third.GetHashCode() ^ Letter.GetHashCode() ^ fifth.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            DBUpVersion VersionObj = obj as DBUpVersion;
            if (null == VersionObj)
                return false;

            return (this == VersionObj);
        }
    }
}
