/*
 * Checks the digital-back path from the loader up. Plug writes an XML state file for one back from
 * the Back template, and DBLoadWrapper runs the loader against it to read or upload.
 * DBLoadDeviceItem, DBLoadDeviceListener and CalibrationDialog are then checked on top of those
 * results. Deleting the state file is how a test unplugs the back, so Plug must come before any
 * read that expects one. Tests that need the firmware library or the log call Start first, which
 * runs StandIns.Start on an app folder and then Program.Shutdown. The calibration tests drive
 * Windows Forms by pumping messages, answering message boxes and reaching private controls through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using GARTARO.CamLoad.Enums;
using GARTARO.FirmwareUpdater;
using GARTARO.FirmwareUpdater.DBLoad;
using GARTARO.FirmwareUpdater.DBLoad.OldFWUpdaterCode;
using GARTARO.FirmwareUpdater.Interfaces;
using Ionic.Zip;
using Xunit;

namespace GARTARO.Tests
{
	/// <summary>
	/// Digital backs through the DBLoad.exe stand-in, with one back in a temp state file that
	/// DBLOAD_STATE points at. DBLoadDeviceListener polls DBLoad.exe wherever a devices list
	/// lives, hence the collection.
	/// </summary>
	[Collection("DBLoad")]
	public class DBLoadTests : IDisposable
	{
		/// <summary>
		/// The template the state file is built from: one back with two components. CalibDate is in
		/// Unix seconds, and 1262304000 reads back as 2010-01-01 in the info test. ModelId is
		/// hexadecimal text, so '1A' is read as 26.
		/// </summary>
		private const string Back = @"<DBLoadState>
  <Back Manufacturer='Sample Backs' Model='P45+' ModelId='1A' Serial='DB012345' Mount='H' CalibDate='1262304000'>
    <Component Name='MAIN' Version='5.2.1' />
    <Component Name='BOOT' Version='1.4' />
  </Back>
</DBLoadState>";

		/// <summary>
		/// Holds an empty camera device list, so the back is the only device. xUnit builds a new
		/// instance for each test and calls Dispose after it, so every test gets its own temp
		/// folder.
		/// </summary>
		private readonly StandIns m_standIns = new StandIns("<CamLoadDevices />");

		public void Dispose()
		{
			m_standIns.Dispose();
		}

		/// <summary>
		/// Plugs the back in, with the given attributes set on it.
		/// </summary>
		private void Plug(params string[] attributes)
		{
			XDocument state = XDocument.Parse(Back);
			// The attributes are read two at a time as name/value pairs, so Plug("Package", "3.1")
			// sets Package='3.1'. The array must hold an even count.
			for (int i = 0; i < attributes.Length; i += 2)
			{
				// SetAttributeValue adds an attribute the template lacks, such as Package or
				// RebootRequest, and replaces one it already has.
				state.Root.Element("Back").SetAttributeValue(attributes[i], attributes[i + 1]);
			}
			// Saving to the path the loader reads is what connects the back.
			state.Save(m_standIns.State);
		}

		private string BackAttribute(string name)
		{
			// Returns null when the attribute is absent, which FirmwareSetUpdatesTheBack checks
			// for Package.
			return (string)XDocument.Load(m_standIns.State).Root.Element("Back").Attribute(name);
		}

		/// <summary>
		/// The program's objects as Main creates them, with no back connected. The devices list and
		/// log are closed before a back is plugged in, as Mono's Dispatcher cannot post the
		/// listener's change event (PROJECT.md); the log still takes lines.
		/// </summary>
		private void Start()
		{
			m_standIns.Start(Path.Combine(m_standIns.Folder, "app"));
			Program.Shutdown();
		}

		private static bool WaitFor(Func<bool> condition)
		{
			// Polls every 20 ms for at most 30 seconds. The result comes from a last call to
			// condition, so a condition that turns true right at the deadline still passes.
			for (DateTime end = DateTime.Now.AddSeconds(30); !condition() && DateTime.Now < end; )
			{
				Thread.Sleep(20);
			}
			return condition();
		}

		[Fact]
		public void InfoReadsTheConnectedBack_NoBackReadsDisconnected()
		{
			// Package makes the back report support for firmware packages, at version 3.1.
			Plug("Package", "3.1");
			DBLoadResult result = new DBLoadWrapper().GetInfo();

			Assert.True(result.Success && result.Connected);
			// ModelId '1A' in the state file comes back as 26.
			Assert.Equal("Sample Backs|P45+|26|DB012345|H", string.Join("|", result.Manufacturer, result.Model, result.ModelId, result.SerialNumber, result.Mount));
			// Component lookup ignores case, so 'boot' finds BOOT.
			Assert.True(result.GetVersion("MAIN") == new DBUpVersion("5.2.1") && result.GetVersion("boot") == new DBUpVersion("1.4"));
			Assert.Equal(new DateTime(2010, 1, 1), result.CalDate);
			Assert.True(result.IsFirmwarePackageSupported);
			Assert.Equal("3.1", result.FirmwarePackageVersion);

			// With no state file the loader reports no back, so the result has neither Success nor
			// Connected.
			File.Delete(m_standIns.State);
			result = new DBLoadWrapper().GetInfo();
			Assert.False(result.Success || result.Connected);
		}

		[Fact]
		public void UploadReportsProgressAndStatus_RefusalComesAsErrorLine()
		{
			Plug();
			DBLoadWrapper wrapper = new DBLoadWrapper();
			List<string> seen = new List<string>();
			// Progress and messages go into one list, so their relative order is checked as well.
			wrapper.OperationProgressChanged += progress => seen.Add(progress.ToString());
			wrapper.OperationMessageChanged += message => seen.Add(message);

			// The binary's VERSION line is what the back takes as MAIN's new version.
			Assert.True(wrapper.Upload("MAIN", m_standIns.Write("main.bin", "VERSION=5.10")));
			// Four progress steps of 25, then the final status message.
			Assert.Equal(new[] { "25", "50", "75", "100", "Upload complete" }, seen);
			Assert.True(wrapper.GetInfo().GetVersion("MAIN") == new DBUpVersion("5.10"));

			// The same wrapper is reused. A refused upload is returned as a result that is still
			// Connected, and the loader's error line becomes ErrorMessage.
			DBLoadResult refused = wrapper.Upload("MAIN", m_standIns.Write("bad.bin", "no version here"));
			Assert.False(refused.Success);
			Assert.True(refused.Connected);
			Assert.Equal("No version in binary", refused.ErrorMessage);
		}

		/// <summary>
		/// Read as the devices list reads it on a change event (not posted here: PROJECT.md).
		/// </summary>
		[Fact]
		public void ListenerReportsThePluggedBack()
		{
			// The listener exists before the back is plugged, so it has to notice the change by
			// polling.
			DBLoadDeviceListener listener = new DBLoadDeviceListener();
			Plug();
			Assert.True(WaitFor(() => listener.ConnectedDevice != null));
			DBLoadDeviceItem back = listener.ConnectedDevice;
			Assert.Equal("P45+ DB012345", back.ModelName + " " + back.SerialNumber);
			// While the back stays connected, repeated reads return the same item.
			Assert.Same(back, listener.ConnectedDevice);

			// Deleting the state file unplugs the back, and the listener must then drop it.
			File.Delete(m_standIns.State);
			Assert.True(WaitFor(() => listener.ConnectedDevice == null));
		}

		/// <summary>
		/// A loader that fills its error pipe before it ends its output is still read to the end.
		/// </summary>
		[Fact]
		public void LongErrorOutputDoesNotStallTheRun()
		{
			Start();
			string folder = Directory.CreateDirectory(Path.Combine(m_standIns.Folder, "noisy")).FullName;
			string loader = Path.Combine(folder, "DBLoad.exe");
			// The script writes 8000 lines to stderr before its single stdout line. A reader that
			// drained only stdout would block once the stderr pipe filled.
			File.WriteAllText(loader, "#!/bin/sh\nyes 'DBLoad warning' | head -n 8000 >&2\necho '#SERIAL: DB012345'\n");
			// Makes the script executable. This test depends on a Unix shell and chmod.
			Process.Start("chmod", "+x \"" + loader + "\"").WaitForExit();
			string current = Environment.CurrentDirectory;
			// With the working directory switched, this folder's DBLoad.exe is the one that runs.
			Environment.CurrentDirectory = folder;
			try
			{
				DBLoadResult result = null;
				// Runs on a background thread so that a stalled read fails the Join timeout
				// instead of hanging the whole run.
				Thread run = new Thread(() => result = new DBLoadWrapper().GetInfo()) { IsBackground = true };
				run.Start();
				Assert.True(run.Join(20000));
				Assert.Equal("DB012345", result.SerialNumber);
			}
			finally
			{
				// The working directory is process-wide, so it is restored even when an assertion
				// fails.
				Environment.CurrentDirectory = current;
			}
		}

		[Fact]
		public void VerifiedCodeLineClearsTheOldVersions()
		{
			// Lines are fed straight to the parser one by one, with no loader run.
			DBLoadResult result = new DBLoadResult(false);
			result.InterpretOutput("#MAIN: 5.2.1");
			result.InterpretOutput("#INFO: Success. New code verified.");

			// After the verified-code line, the MAIN version read earlier is DBUpVersion.Zero.
			Assert.True(result.GetVersion("MAIN") == DBUpVersion.Zero);
			// Also when no version came before it.
			new DBLoadResult(false).InterpretOutput("#INFO: Success. New code verified.");
		}

		[Fact]
		public void DeviceItemMapsModelNameToType()
		{
			// Builds a result that holds only a model line and returns the device type it maps to.
			Func<string, EnumCamLoadDeviceType> type = model =>
			{
				DBLoadResult result = new DBLoadResult(false);
				result.InterpretOutput("#MODEL: " + model);
				return new DBLoadDeviceItem(result).ModelType;
			};

			Assert.Equal(EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_LEGACY, type("P20"));
			// Matching ignores case, and a trailing '+' selects the P-back type instead of legacy.
			Assert.Equal(EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_PBACK, type("p20+"));
			Assert.Equal(EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_IQBACK, type("IQ180"));
			Assert.Equal(EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_DB_CREDO, type("Credo 60"));
			// A model that is not recognised maps to the NONE type.
			Assert.Equal(EnumCamLoadDeviceType.CAMLOAD_DEVICE_TYPE_NONE, type("X1"));
		}

		[Fact]
		public void DeviceItemComparesVersionsFromTheOfferedSide()
		{
			Plug("Package", "3.1");
			DBLoadDeviceItem back = new DBLoadDeviceItem(new DBLoadWrapper().GetInfo());

			// Compares the offered version with the installed MAIN 5.2.1. 5.10 is newer because
			// the parts compare as numbers, not as text.
			Assert.Equal(1, back.CompareComponent("MAIN", "5.10"));
			Assert.Equal(0, back.CompareComponent("main", "5.2.1"));
			Assert.Equal(-1, back.CompareComponent("MAIN", "5.2"));
			// An offered version with a 'd' suffix still counts as newer than plain 5.2.1.
			Assert.Equal(1, back.CompareComponent("MAIN", "5.2.1d1"));
			// An offered package 3.0.9 is older than the installed 3.1, so the result is -1.
			Assert.Equal(-1, back.CompareFirmwarePackageVersion("3.0.9"));
			// Suffix letters do not sort alphabetically: d ranks below a, and f ranks above b.
			Assert.True(new DBUpVersion("2.1d9") < new DBUpVersion("2.1a1") && new DBUpVersion("2.1f1") > new DBUpVersion("2.1b7"));
			// Components keep the order they have in the state file.
			Assert.Equal("MAIN=5.2.1 BOOT=1.4", string.Join(" ", back.FirmwareComponents.Select(c => c.ComponentName + "=" + c.ComponentVersion)));
		}

		/// <summary>
		/// The back asks for a restart before it takes MAIN; after the answer the same binary goes
		/// in again.
		/// </summary>
		[Fact]
		public void ComponentUpdateWaitsForTheRequestedRestart()
		{
			// RebootRequest makes the back turn MAIN down once and ask for a restart first.
			Plug("RebootRequest", "MAIN");
			DBLoadDeviceItem back = new DBLoadDeviceItem(new DBLoadWrapper().GetInfo());

			back.UpdateComponent("MAIN", m_standIns.Write("main.bin", "VERSION=5.3"));
			// UpdateComponent returns at once and works in the background, so the test waits for
			// the alert.
			Assert.True(WaitFor(() => back.IsAlertSet));
			Assert.Equal("Please physically restart the Digital Back to continue", back.AlertText);
			// Nothing has been written while the alert is open.
			Assert.Equal("5.2.1", BackAttributeOf("MAIN"));
			// Answering yes resumes the update, and the same file is sent again.
			back.SetAlertResponse(true);

			Assert.True(WaitFor(() => !back.IsBusy));
			Assert.Equal("Update finished", back.UpdateStatusMessage);
			// The item's own component list is refreshed too, not only the state file.
			Assert.Equal("5.3", back.FirmwareComponents.Single(c => c.ComponentName == "MAIN").ComponentVersion);
		}

		private string BackAttributeOf(string component)
		{
			// Returns one component's version as the state file now holds it. Single throws if the
			// name is missing or appears twice.
			return (string)XDocument.Load(m_standIns.State).Root.Element("Back").Elements("Component").Single(c => (string)c.Attribute("Name") == component).Attribute("Version");
		}

		[Fact]
		public void ComponentUpdateGivesUpAfterFourFailedUploads()
		{
			Plug();
			DBLoadDeviceItem back = new DBLoadDeviceItem(new DBLoadWrapper().GetInfo());

			// The plugged back has no TGEN component, so the uploads fail and the item ends on a
			// failure status.
			back.UpdateComponent("TGEN", m_standIns.Write("tgen.bin", "VERSION=1.0"));

			Assert.True(WaitFor(() => !back.IsBusy));
			Assert.Equal("Failed to update component: TGEN", back.UpdateStatusMessage);
		}

		/// <summary>
		/// A dropped .fwr for the P45+: a back without package support takes its components, one
		/// with it takes the whole package and then warns that it may disconnect.
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void FirmwareSetUpdatesTheBack(bool package)
		{
			// Start gives the program the firmware library that AddFirmwareFile uses.
			Start();
			string fwr = Path.Combine(m_standIns.Folder, "P45.fwr");
			using (ZipFile zip = new ZipFile())
			{
				// The manifest describes release 3.2 for the P45+ with H mount, carrying MAIN 5.3.
				zip.AddEntry("Manifest.xml", "<release compatible_version='1' models='P45+' release_version='3.2'>" +
					"<component type='MAIN'><firmware_file version='5.3' mount='H'>MAIN.bin</firmware_file></component></release>");
				zip.AddEntry("MAIN.bin", "VERSION=5.3");
				// Package.bin is what a back with package support takes. Its PACKAGE line sets the
				// back's package version.
				zip.AddEntry("Package.bin", "PACKAGE=3.2\r\nMAIN=5.3\r\nUIFC=1.1");
				zip.Save(fwr);
			}
			Program.FirmwareLibrary.AddFirmwareFile(fwr);
			IFirmwareSet set = Program.FirmwareLibrary.FirmwareFiles.Single(s => s.Name == "P45.fwr");
			// Whether the back supports packages depends only on the Package attribute being
			// present.
			if (package) Plug("Package", "3.1"); else Plug();
			DBLoadDeviceItem back = new DBLoadDeviceItem(new DBLoadWrapper().GetInfo());

			back.Update(set);
			if (package)
			{
				// Only the package path raises an alert: the warning that the back may disconnect.
				Assert.True(WaitFor(() => back.IsAlertSet));
				Assert.StartsWith("Please follow the update progress", back.AlertText);
				back.SetAlertResponse(true);
			}

			Assert.True(WaitFor(() => !back.IsBusy));
			Assert.Equal("Update finished", back.UpdateStatusMessage);
			Assert.Equal("5.3", BackAttributeOf("MAIN"));
			// Without package support the Package attribute is never added, so it reads as null.
			Assert.Equal(package ? "3.2" : null, BackAttribute("Package"));
		}

		private static T Field<T>(CalibrationDialog dialog, string name) where T : Control
		{
			// Reads a private control field of the dialog through reflection. The cast throws if
			// the field holds a different type.
			return (T)typeof(CalibrationDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
		}

		/// <summary>
		/// Runs the dialog's message loop until done holds, answering each message box with answer;
		/// returns the captions of the boxes shown.
		/// </summary>
		private static List<string> Pump(Func<List<string>, bool> done, DialogResult answer)
		{
			List<string> captions = new List<string>();
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
			{
				timer.Tick += (sender, e) =>
				{
					// Boxes are found by type name. Only boxes with no DialogResult yet are taken,
					// so each one is captured and answered once.
					foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.DialogResult == DialogResult.None).ToList())
					{
						captions.Add(box.Text);
						// Setting DialogResult closes the modal box, and answer goes back to the
						// code that showed it.
						box.DialogResult = answer;
					}
				};
				timer.Start();
				// DoEvents runs the UI thread's queue, including the timer ticks. Gives up after
				// 30 seconds and returns whatever was captured.
				for (DateTime end = DateTime.Now.AddSeconds(30); !done(captions) && DateTime.Now < end; )
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
			}
			return captions;
		}

		/// <summary>
		/// The dialog as a dropped .calib opens it: file checked on load, Upload enabled for this
		/// back's file; then what the Upload button calls.
		/// </summary>
		private List<string> Upload(CalibrationDialog dialog, DialogResult answer)
		{
			dialog.Show();
			// Waits until the load-time check enables Upload, cancelling any box that appears on
			// the way.
			Pump(captions => Field<Button>(dialog, "UploadBtn").Enabled, DialogResult.Cancel);
			// Calls the private click handler directly, with a null sender.
			typeof(CalibrationDialog).GetMethod("UploadBtn_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { null, EventArgs.Empty });
			// Finishes once a box has been answered and the progress bar is hidden again.
			return Pump(captions => captions.Count > 0 && !Field<ProgressBar>(dialog, "progressBar1").Visible, answer);
		}

		[Fact]
		public void CalibrationDialogShowsTheFile_BacksUpThenUploads()
		{
			Start();
			Plug();
			string backup = Directory.CreateDirectory(Path.Combine(m_standIns.Folder, "backup")).FullName;
			// The backup folder exists, so the current calibration can be saved before the new one
			// is sent.
			using (CalibrationDialog dialog = new CalibrationDialog(backup, m_standIns.Write("new.calib", "SERIAL=DB012345\r\nDATE=1300000000")))
			{
				Assert.Equal(new[] { "Success" }, Upload(dialog, DialogResult.OK));
				// DATE 1300000000 is shown as 2011/03/13 07:06 in the dialog's format.
				Assert.Equal("2011/03/13 07:06", Field<Label>(dialog, "CalFileCreated").Text);
				Assert.Equal("2010/01/01 00:00", Field<Label>(dialog, "BackCalDate").Text);
				// After a successful upload the dialog closes itself.
				Assert.False(dialog.Visible);
			}
			Assert.Equal("1300000000", BackAttribute("CalibDate"));
			// Exactly one backup is written, named after the back's serial.
			string saved = Directory.GetFiles(backup, "DB012345_*.bak.calib").Single();
			// The backup holds the back's current calibration, DATE 1262304000, not the contents
			// of the new file.
			Assert.StartsWith("SERIAL=DB012345\r\nDATE=1262304000", File.ReadAllText(saved));
		}

		[Fact]
		public void CalibrationDialogRefusesAnotherBacksFile()
		{
			Start();
			Plug();
			using (CalibrationDialog dialog = new CalibrationDialog(m_standIns.Folder, m_standIns.Write("other.calib", "SERIAL=DB999999\r\nDATE=1300000000")))
			{
				dialog.Show();
				// A serial mismatch shows one box, and the dialog closes once that box is
				// answered.
				Assert.Equal(new[] { "Digital Back/Calibration file mismatch" }, Pump(captions => captions.Count > 0 && !dialog.Visible, DialogResult.Cancel));
				Assert.False(Field<Button>(dialog, "UploadBtn").Enabled);
			}
			// The back keeps its calibration date.
			Assert.Equal("1262304000", BackAttribute("CalibDate"));
		}

		[Fact]
		public void CalibrationDialogStopsWhenTheBackupFails()
		{
			Start();
			Plug();
			// The backup folder does not exist, so writing the backup fails.
			using (CalibrationDialog dialog = new CalibrationDialog(Path.Combine(m_standIns.Folder, "missing"), m_standIns.Write("new.calib", "SERIAL=DB012345\r\nDATE=1300000000")))
			{
				// Answering No to the failure box stops the upload.
				Assert.Equal(new[] { "Unable to write to backup Path" }, Upload(dialog, DialogResult.No));
				// The dialog stays open after the failed backup.
				Assert.True(dialog.Visible);
			}
			Assert.Equal("1262304000", BackAttribute("CalibDate"));
		}
	}
}
