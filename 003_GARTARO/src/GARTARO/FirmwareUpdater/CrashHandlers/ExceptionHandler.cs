using System;
using System.Threading;
using System.Windows.Forms;
using GARTARO.FirmwareUpdater.Properties;
using System.IO;
using System.Diagnostics;

namespace GARTARO.FirmwareUpdater.CrashHandlers
{
    /// <summary>
    /// Every path through these handlers ends by killing the process; none returns control to the
    /// failing code.
    /// </summary>
    internal static class ExceptionHandler
    {        
        /// <summary>
        /// Main fail callback handler
        /// </summary>
        public static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be a non-Exception object. In that case only its text is shown,
            // in a plain message box.
            Exception ex = e.ExceptionObject as Exception;            
            if (ex != null)
            {

                HandleException(ex);
            }
            else
            {
                string errorMessage;
                try
                {
                    // Guarded because ToString runs code belonging to the thrown object and can
                    // itself throw.
                    errorMessage = e.ExceptionObject.ToString();
                }
                catch
                {
                    errorMessage = Resources.UNKNOWN_ERROR_OCCURED;
                }
                DisplayFatalError(errorMessage);
            }

            KillApplication();
        }

        /// <summary>
        /// Windows Forms Thread end callback handler
        /// </summary>
        public static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Never returns, because HandleException kills the process.
            HandleException(e.Exception);
        }

        /// <summary>
        /// Terminates the current process immediately
        /// </summary>
        private static void KillApplication()
        {
            //Brute force, we don't want to go back to a dirty state
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Displays a fatal error message
        /// </summary>
        /// <param name="message">The error message to be displayed</param>
        private static void DisplayFatalError(string message)
        {
            try
            {
                // Failures are swallowed so a failing message box cannot raise a new exception
                // from inside the crash handler.
                MessageBox.Show(message, Resources.FATAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles unknown exceptions found by the software.
        /// Shows a window with the details of the exception for sending reports
        /// and then terminates the application
        /// </summary>
        /// <param name="ex">The exception</param>
        private static void HandleException(Exception ex)
        {
            // A missing file during type initialization gets a short user message instead of the
            // crash report dialog.
            if (ex is TypeInitializationException && ex.InnerException is FileNotFoundException)
            {
                HandleMissingFile(ex.InnerException as FileNotFoundException);
            }
            else
            {
                try
                {
                    CrashReportDialog dlg = new CrashReportDialog(ex);
                    dlg.ShowDialog();
                }
                catch
                {
                    // Used if the crash report dialog itself fails to open or show.
                    DisplayFatalError(Resources.UNKNOWN_ERROR_OCCURED_2);
                }
            }

            KillApplication();
        }

        /// <summary>
        /// If the exception is file not found we can give the user greater detail about the
        /// reason for the exception
        /// </summary>
        /// <param name="fnfe">The file not found exception</param>
        private static void HandleMissingFile(FileNotFoundException fnfe)
        {
            string message = Resources.ERROR_MISSING_FILES_REINSTALL;

            //If the DLL is referenced, we can help the user a bit better about the problem
            // An exception made with only a message has no file name.
            if (fnfe.FileName != null && fnfe.FileName.StartsWith("WindowsBase"))
            {
                // A missing WindowsBase gets this text instead of the reinstall advice.
                message = Resources.ERROR_MISSING_DOTNET_3;
            }
            // The exception's own message comes first, then the advice, separated by a blank line.
            DisplayFatalError(fnfe.Message + "\n\n" + message);
        }
    }
}
