/*
 * Tests the program's support code, partly through private members. Reflection reads dialog fields
 * and invokes click handlers and a static handler, and a WinForms message loop is pumped until a
 * condition holds. The crash report dialog either writes its XML report to the temp folder or
 * posts it to a Python feedback server on a free loopback port. Dispose stops that server before
 * StandIns shuts Program down and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using GARTARO.FirmwareUpdater;
using GARTARO.FirmwareUpdater.Components;
using GARTARO.FirmwareUpdater.CrashHandlers;
using Xunit;

namespace GARTARO.Tests
{
	/// <summary>
	/// The program's own support jobs: the crash report dialog with the feedback-server stand-in,
	/// the console window, and saving a dropped config.
	/// </summary>
	public class SupportTests : IDisposable
	{
		private readonly StandIns m_standIns = new StandIns("<CamLoadDevices />");
		private Process m_feedbackServer;

		public void Dispose()
		{
			if (m_feedbackServer != null)
			{
				m_feedbackServer.Kill();
				m_feedbackServer.WaitForExit();
			}
			m_standIns.Dispose();
		}

		/// <summary>
		/// GetField returns null for an unknown name, so a renamed field fails here with a
		/// NullReferenceException rather than a clear message.
		/// </summary>
		private static object Field(object target, string name)
		{
			return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		private static void Click(object target, string handler)
		{
			// Calls a private handler as a click would, with a null sender; exceptions it throws
			// arrive wrapped in TargetInvocationException.
			target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { null, EventArgs.Empty });
		}

		private static void PumpUntil(Func<bool> condition)
		{
			// Pumps for at most 20 seconds, pausing 20 ms between checks. The condition is checked
			// once more afterwards, so a timeout fails the test instead of passing silently.
			DateTime fEnd = DateTime.Now.AddSeconds(20);
			while (!condition() && DateTime.Now < fEnd)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.True(condition());
		}

		private CrashReportDialog ShowCrashDialog()
		{
			CrashReportDialog fDialog = new CrashReportDialog(new InvalidOperationException("Outer failure", new IOException("Inner cause")));
			fDialog.Show();
			// The dialog counts as ready once its submit button turns enabled, so every test waits
			// for that first.
			PumpUntil(() => ((Button)Field(fDialog, "buttonSubmit")).Enabled);
			return fDialog;
		}

		private string StartFeedbackServer()
		{
			int fPort = StandIns.FreePort();
			string fScript = StandIns.StubFile(Path.Combine("FeedbackServer", "feedback_server.py"));
			// The arguments are the quoted script path, the port, and a quoted reports folder
			// inside the StandIns folder, where the submit test counts the saved reports.
			m_feedbackServer = StandIns.StartServer("\"" + fScript + "\" " + fPort + " \"" + Path.Combine(m_standIns.Folder, "reports") + "\"", fPort, m_standIns.Folder);
			return "http://127.0.0.1:" + fPort + "/";
		}

		[Fact]
		public void CrashDialogGathersSystemInfoAndViewReportWritesTheXmlReport()
		{
			using (CrashReportDialog fDialog = ShowCrashDialog())
			{
				((TextBox)Field(fDialog, "textBoxDescription")).Text = "Clicked update";
				Click(fDialog, "buttonViewReport_Click");
			}
			XElement fReport = XElement.Load(Path.Combine(Path.GetTempPath(), "FirmwareUpdaterCrash.xml"));
			XElement fException = fReport.Element("exception");
			Assert.Equal("System.InvalidOperationException", (string)fException.Attribute("type"));
			Assert.Equal("Inner cause", (string)fException.Element("exception").Element("message"));
			Assert.Equal("Clicked update", (string)fReport.Element("user").Element("description"));
			Assert.Contains("OPERATING SYSTEM", ((string)fReport.Element("system")).ToUpperInvariant());
		}

		[Fact]
		public void SubmitPostsTheReportToTheFeedbackServerAndAFailureIsShown()
		{
			string fUrl = StartFeedbackServer();
			// The fail path is expected to get status 500 from the server, and the dialog shows it
			// in labelInfo.
			FirmwareUpdater.Properties.Settings.Default["CrashReportUrl"] = fUrl + "fail";
			try
			{
				using (CrashReportDialog fDialog = ShowCrashDialog())
				{
					Click(fDialog, "buttonSubmit_Click");
					// The button is disabled while a post runs, so waiting for it to be enabled
					// again waits for the failure to arrive.
					PumpUntil(() => ((Button)Field(fDialog, "buttonSubmit")).Enabled);
					Assert.Contains("500", ((Label)Field(fDialog, "labelInfo")).Text);

					FirmwareUpdater.Properties.Settings.Default["CrashReportUrl"] = fUrl + "LogCrash.ashx";
					Click(fDialog, "buttonSubmit_Click");
					PumpUntil(() => fDialog.IsDisposed);
				}
			}
			finally
			{
				// Reload drops the URL changes that were never saved, so later tests see the
				// stored setting again.
				FirmwareUpdater.Properties.Settings.Default.Reload();
			}
			// Only the second post succeeded, so exactly one report was saved, and its top
			// exception is the outer one.
			string[] fReports = Directory.GetFiles(Path.Combine(m_standIns.Folder, "reports"));
			Assert.Single(fReports);
			Assert.Equal("Outer failure", (string)XElement.Load(fReports[0]).Element("exception").Element("message"));
		}

		[Fact]
		public void ConsoleWindowShowsTheLogLines()
		{
			m_standIns.Start(Path.Combine(m_standIns.Folder, "app"));
			Program.Log.LogLine("A line for the console");
			// The result is not asserted here; if the line never reaches the console content,
			// PumpUntil below fails instead.
			SpinWait.SpinUntil(() => Array.Exists(Program.Log.ConsoleContent, l => l.EndsWith("A line for the console")), 5000);
			// Mono's Dispatcher cannot post the log's change notification, so the window is
			// closed again before anything else is logged.
			using (ConsoleWindow fConsole = new ConsoleWindow())
			{
				fConsole.Show();
				TextBox fContent = (TextBox)Field(fConsole, "m_textBoxContent");
				PumpUntil(() => fContent.Text.Contains("A line for the console"));
			}
		}

		[Fact]
		public void DroppedConfigIsSavedAndReadAtTheNextStart()
		{
			string fApp = Path.Combine(m_standIns.Folder, "app");
			string fDropped = Path.Combine(m_standIns.Folder, "dropped.cfg");
			File.WriteAllText(fDropped, "<config><server_list selected='Local'><server name='Local'>http://127.0.0.1:1/</server></server_list></config>");
			m_standIns.Start(fApp);
			// A dropped config is expected to be saved into place; a missing file returns false
			// instead of throwing.
			Assert.True(Program.SaveConfig(fDropped));
			Assert.False(Program.SaveConfig(Path.Combine(m_standIns.Folder, "missing.cfg")));
			// Shut down before the second Start so that Initialize reads the saved config afresh;
			// Dispose ends the second run.
			Program.Shutdown();

			m_standIns.Start(fApp);
			Assert.Equal("Local", Program.Config.SelectedServerName);
		}

		[Fact]
		public void DebugFeaturesAreOnOnlyWithTheMarkerFileInTheWorkingFolder()
		{
			// The marker is looked for in the process's current folder, not the application
			// folder. It is deleted in finally so it cannot reach other tests.
			string fMarker = Path.Combine(Environment.CurrentDirectory, "turnDebugLogsOn");
			m_standIns.Start(Path.Combine(m_standIns.Folder, "app"));
			Assert.False(Program.EnableDebugFeatures);
			Program.Shutdown();
			File.WriteAllText(fMarker, "");
			try
			{
				m_standIns.Start(Path.Combine(m_standIns.Folder, "app"));
				Assert.True(Program.EnableDebugFeatures);
			}
			finally
			{
				File.Delete(fMarker);
			}
		}

		/// <summary>
		/// Answers the fatal-error message box and returns its caption and text (Mono's message box
		/// keeps its text in the field msgbox_text).
		/// </summary>
		private static string[] MissingFileMessage(string fileName)
		{
			string[] fShown = null;
			// A WinForms timer ticks through the message loop that the modal box runs on this
			// thread, so it can find and close the box while Invoke below blocks.
			System.Windows.Forms.Timer fTimer = new System.Windows.Forms.Timer();
			fTimer.Interval = 100;
			fTimer.Tick += (s, e) =>
			{
				foreach (Form fForm in Application.OpenForms)
				{
					FieldInfo fText = fForm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					if (fText != null)
					{
						fShown = new string[] { fForm.Text, (string)fText.GetValue(fForm) };
						fTimer.Stop();
						fForm.Close();
						return;
					}
				}
			};
			fTimer.Start();
			// Blocks until the timer closes the box; fShown stays null if no message box was ever
			// found.
			typeof(ExceptionHandler).GetMethod("HandleMissingFile", BindingFlags.NonPublic | BindingFlags.Static)
				.Invoke(null, new object[] { new FileNotFoundException("Could not load " + fileName, fileName) });
			fTimer.Dispose();
			return fShown;
		}

		[Fact]
		public void MissingFileGetsTheShortMessageWithItsAdvice()
		{
			string[] fShown = MissingFileMessage("Ionic.Zip, Version=1.16.0.0");
			Assert.Equal(FirmwareUpdater.Properties.Resources.FATAL_ERROR, fShown[0]);
			Assert.Equal("Could not load Ionic.Zip, Version=1.16.0.0\n\n" + FirmwareUpdater.Properties.Resources.ERROR_MISSING_FILES_REINSTALL, fShown[1]);
			Assert.EndsWith(FirmwareUpdater.Properties.Resources.ERROR_MISSING_DOTNET_3, MissingFileMessage("WindowsBase, Version=3.0.0.0")[1]);
		}
	}
}
