/*
 * Runs the installer wrapper's private Main in-process with the console captured, then checks what
 * it prints and the code it returns. The cases are a forwarded argument, no arguments at all, and
 * an installer that cannot start.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using Xunit;

namespace GARTARO.Tests
{
	public class DPInstWrapperTests
	{
		private static string Run(string[] args, out int exitCode)
		{
			// Main is private and static, so it is found through reflection. The args array is
			// wrapped in an object array to match Main's single parameter.
			MethodInfo main = typeof(GARTARO.DPInstWrapper.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
			// Finalizers of the objects earlier tests left behind write to the console; they run
			// before the console is captured.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			TextWriter previous = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				exitCode = (int)main.Invoke(null, new object[] { args });
			}
			finally
			{
				// Restored even if Main throws, so later output goes to the real console.
				Console.SetOut(previous);
			}
			// Carriage returns are stripped, so the expected text needs only \n.
			return output.ToString().Replace("\r", "");
		}

		[Fact]
		public void RunsInstallerWithForwardedArgumentAndPrintsItsExitCode()
		{
			string script = Path.Combine(Path.GetTempPath(), "dpinst_test.sh");
			string marker = script + ".arg";
			// The script writes its first argument to the marker file and exits with 3.
			File.WriteAllText(script, "#!/bin/sh\necho \"$1\" > " + marker + "\nexit 3\n");
			Process.Start("chmod", "+x " + script).WaitForExit();
			int exitCode;
			string output = Run(new string[] { script, "/q" }, out exitCode);
			Assert.Equal("Installing Fabrikam Driver\nDPinst returned: 3\nSuccess\n", output);
			// The wrapper returns 0 even though the installer exited with 3; it only prints that
			// code.
			Assert.Equal(0, exitCode);
			Assert.Equal("/q", File.ReadAllText(marker).Trim());
		}

		[Fact]
		public void WithoutArgumentsPrintsUsageAndExitsOne()
		{
			int exitCode;
			string output = Run(new string[0], out exitCode);
			Assert.StartsWith("Please use dpinst_x86.exe", output);
			Assert.Equal(1, exitCode);
		}

		[Fact]
		public void InstallerThatCannotStartIsReportedAsFailed()
		{
			int exitCode;
			string output = Run(new string[] { "/nonexistent/dpinst.exe" }, out exitCode);
			Assert.Contains("Failed: ", output);
			Assert.Equal(0, exitCode);
		}
	}
}
