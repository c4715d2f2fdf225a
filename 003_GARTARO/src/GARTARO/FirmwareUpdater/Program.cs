using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using GARTARO.FirmwareUpdater.Config;
using GARTARO.FirmwareUpdater.CrashHandlers;
using GARTARO.FirmwareUpdater.Interfaces;
using GARTARO.FirmwareUpdater.Properties;
using GARTARO.FirmwareUpdater.Utilities;

namespace GARTARO.FirmwareUpdater
{
    /// <summary>
    /// The start: creates the objects that the windows share, runs the main window and disposes
    /// what it created.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Newest update_list.xml format that FWRWebSource reads.
        /// </summary>
        internal const int MaxCompatibleFWRUpdateListVersion = 1;

        /// <summary>
        /// Newest firmware set manifest that FWRFirmwareSet reads (model ids from version 5 on).
        /// </summary>
        internal const int MaxCompatibleFWRSetVersion = 5;

        private const string LOG_FILE_NAME = "FirmwareUpdater.log";

        internal static string ApplicationFolder { get; private set; }

        internal static Log Log { get; private set; }

        internal static ConfigFile Config { get; private set; }

        internal static IDownloadManager DownloadManager { get; private set; }

        internal static IFirmwareLibrary FirmwareLibrary { get; private set; }

        internal static DevicesList DevicesList { get; private set; }

        internal static bool EnableDebugFeatures
        {
            get { return Config != null && Config.EnableDebugPrint; }
        }

        [STAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += ExceptionHandler.AppDomain_UnhandledException;
            Application.ThreadException += ExceptionHandler.Application_ThreadException;
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Initialize(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IxdeVik", "FirmwareUpdater"));
            RunMainWindow();
            Shutdown();
        }

        /// <summary>
        /// Kept out of Main, so the start-up work is done before the main window's types load.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunMainWindow()
        {
            Application.Run(new MainWindow());
        }

        /// <summary>
        /// Creates the application folder, the log, the config, the download manager, the
        /// firmware library and the devices list, in this order, as each uses the ones before.
        /// </summary>
        internal static void Initialize(string applicationFolder)
        {
            ApplicationFolder = applicationFolder;
            if (!Directory.Exists(ApplicationFolder))
            {
                Helpers.CreateSharedDirectory(ApplicationFolder);
            }
            Log = new Log(Path.Combine(ApplicationFolder, LOG_FILE_NAME));
            Log.LogLine("Firmware Updater " + typeof(Program).Assembly.GetName().Version + " started in " + ApplicationFolder);

            Config = new ConfigFile(Path.Combine(ApplicationFolder, Resources.SERVER_CONFIG_FILE_NAME));
            Log.EnableDebugLog = Config.EnableDebugPrint;
            Log.LogLine("Config read, selected server: " + (Config.SelectedServerName ?? "(none)"));

            DownloadManager = new DownloadManager();
            FirmwareLibrary = new FirmwareLibrary(ApplicationFolder);
            Log.LogLine("Firmware library ready with " + FirmwareLibrary.FirmwareFiles.Count + " firmware files");

            DevicesList = new DevicesList(Path.Combine(ApplicationFolder, Resources.CAM_LOAD_LOG_FILE_NAME));
            Log.LogLine("Devices list ready with " + DevicesList.Devices.Count + " devices");
        }

        /// <summary>
        /// Disposes the devices list and then the log, whose thread keeps the process alive.
        /// </summary>
        internal static void Shutdown()
        {
            if (DevicesList != null)
            {
                DevicesList.Dispose();
                DevicesList = null;
            }
            if (Log != null)
            {
                Log.LogLine("Firmware Updater closed");
                Log.Dispose();
            }
        }

        /// <summary>
        /// Replaces the config file with the given one. The new config is read at the next start.
        /// </summary>
        internal static bool SaveConfig(string fileName)
        {
            try
            {
                File.Copy(fileName, Path.Combine(ApplicationFolder, Resources.SERVER_CONFIG_FILE_NAME), true);
                Log.LogLine("Config saved from " + fileName);
                return true;
            }
            catch (Exception ex)
            {
                Log.LogLine("Failed to save config from " + fileName, LogMsgType.LogMsgError);
                Log.LogLine(ex);
                return false;
            }
        }
    }
}
