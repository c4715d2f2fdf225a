using System.Threading;

namespace SysInfo
{
    /// <summary>
    /// Receives the finished report text from SystemInformation.GetSysInfoNonBlocking.
    /// </summary>
    public delegate void OnInfoEvent(string info);

    /// <summary>
    /// Creates the worker threads of the SysInfo sections. The threads are background threads, so
    /// an unfinished report does not keep the program alive.
    /// </summary>
    public static class ThreadManager
    {
        #region METHODS (1) 

        public static Thread CreateThread(ThreadStart start, string name)
        {
            Thread thread = new Thread(start);
            thread.Name = name;
            thread.IsBackground = true;
            return thread;
        }

        #endregion METHODS
    }
}
