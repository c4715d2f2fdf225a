/*
 * Runs the program named by the first argument, with the optional second argument as its command
 * line, waits for it to finish and prints its exit code. The wrapper returns 1 only when no
 * argument is given, and 0 otherwise.
 */
using System;
using System.Diagnostics;

namespace GARTARO.DPInstWrapper
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Please use dpinst_x86.exe for 32bit platform or dpinst_x64.exe for 64bit OS");
                return 1;
            }
            Console.WriteLine("Installing Fabrikam Driver");
            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.FileName = args[0];
            if (args.Length > 1)
            {
                // Only the second argument is passed on, as one string, and any later ones are
                // ignored.
                startInfo.Arguments = args[1];
            }
            try
            {
                Process process = Process.Start(startInfo);
                // The wait is needed before reading ExitCode below.
                process.WaitForExit();

                Console.WriteLine("DPinst returned: " + process.ExitCode);
                Console.WriteLine("Success");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed: " + e.Message);
                return 0;
            }
        }
    }
}
