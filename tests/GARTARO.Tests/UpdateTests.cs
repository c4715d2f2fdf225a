/*
 * Drives firmware updates of CamLoad cameras through the devices list that Program.Initialize
 * builds. The Cameras fixture is created once for the class: it writes ten iX models, ids 41 to
 * 50, and starts Program. Each test updates cameras that no other test touches. Release zips a
 * manifest and one binary per component into a .fwr file, adds it through the firmware library and
 * returns its set. Tests then start an update, watch PropertyChanged and wait with Ends for the
 * expected status.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using GARTARO.CamLoad;
using GARTARO.FirmwareUpdater;
using GARTARO.FirmwareUpdater.Components;
using GARTARO.FirmwareUpdater.FWRHanders;
using GARTARO.FirmwareUpdater.Interfaces;
using GARTARO.FirmwareUpdater.Properties;
using GARTARO.FirmwareUpdater.UpdateProcess;
using Ionic.Zip;
using Xunit;

namespace GARTARO.Tests
{
	/// <summary>
	/// Updating CamLoad cameras of the stand-in through the devices list that Program.Initialize
	/// builds: firmware sets are .fwr files added through the firmware library's local source, and
	/// each test works on cameras of its own.
	/// </summary>
	public class UpdateTests : IClassFixture<UpdateTests.Cameras>
	{
		/// <summary>
		/// xUnit creates this once for the class and disposes it after the last test, so Program
		/// and its cameras stay up between tests.
		/// </summary>
		public class Cameras : IDisposable
		{
			/// <summary>
			/// {0} is both the device id and the end of the serial, e.g. 41 gives IX000041; {1}
			/// adds attributes to the model, and {2} supplies its components.
			/// </summary>
			private const string Model = "<Device id='{0}' name='iX Camera' manufacturer='Example' type='CAMLOAD_DEVICE_TYPE_INDUSTRIAL_CAMERA'>" +
				"<Model name='iX Camera' type='CAMLOAD_MODEL_TYPE_CAMBODY_iX' modelId='150' serial='IX0000{0}' hardwareRevision='B' programming='true' {1}>{2}</Model></Device>";
			private const string Three = "<Component name='Main' version='1.2.0' /><Component name='FPGA' version='01.04.0007' /><Component name='Boot' version='2.0.0' />";
			private const string Package = "packageSupport='true' packageVersion='1.2.0'";

			private readonly StandIns m_standIns;

			public Cameras()
			{
				// 44 and 48 take packages, 45 too and disconnects afterwards; 50 has components of its own.
				string devices = string.Concat(Enumerable.Range(41, 9).Select(id => string.Format(Model, id,
					id == 44 || id == 48 ? Package : id == 45 ? Package + " disconnectsAfterPackage='true'" : "", Three))) +
					string.Format(Model, 50, "", "<Component name='MAIN' version='1.2.0' /><Component name='Extra' version='3.0' />" +
					"<Component name='BOOT' version='1.0.0' /><Component name='FPGA' version='02.00.0000' />");
				m_standIns = new StandIns("<CamLoadDevices>" + devices + "</CamLoadDevices>");
				Directory.CreateDirectory(Path.Combine(Folder, "app"));
				m_standIns.Start(Path.Combine(Folder, "app"));
			}

			public string Folder
			{
				get { return m_standIns.Folder; }
			}

			public void Dispose()
			{
				m_standIns.Dispose();
			}
		}

		private const string Finished = "Update finished";
		private readonly string m_folder;

		public UpdateTests(Cameras cameras)
		{
			m_folder = cameras.Folder;
		}

		private static IDeviceItem Camera(int id)
		{
			// For example, id 41 looks up serial IX000041; Single fails if that camera is missing
			// or listed twice.
			return Program.DevicesList.Devices.Single(d => d.SerialNumber == "IX0000" + id);
		}

		private static string Versions(IDeviceItem device)
		{
			// Lists name=version pairs in the device's own order, so a changed order fails the
			// comparisons too.
			return string.Join(" ", device.FirmwareComponents.Select(c => c.ComponentName + "=" + c.ComponentVersion));
		}

		/// <summary>
		/// Waits for the queue to end with the given status.
		/// </summary>
		private static void Ends(IDeviceItem device, string status)
		{
			// Both conditions must hold: a matching status while the device is still busy does not
			// count, and a timed-out wait reports the last status seen.
			Assert.True(SpinWait.SpinUntil(() => !device.IsBusy && device.UpdateStatusMessage == status, 10000), device.UpdateStatusMessage);
		}

		/// <summary>
		/// A release (compatible_version 4, keyed by model name) of the given components ("name=version", a
		/// trailing "!text" gives the component an alert), each with a binary carrying its version, plus the
		/// given extra entries; added through the firmware library as a dropped file is.
		/// </summary>
		private IFirmwareSet Release(string name, string release, string[] components, params string[] entries)
		{
			// The set is looked up by this file name below, so each name may be used only once in
			// the class or Single fails.
			string file = Path.Combine(m_folder, name + ".fwr");
			using (ZipFile zip = new ZipFile())
			{
				string manifest = "";
				// Splitting on '=' and '!' yields a name and a version plus an optional alert. For
				// example, "Main=1.3.0!Restart the camera" gives Main, 1.3.0 and Restart the
				// camera.
				foreach (string[] c in components.Select(c => c.Split('=', '!')))
				{
					manifest += "<component type='" + c[0] + "'><firmware_file version='" + c[1] + "'>" + c[0] + ".bin</firmware_file>" +
						(c.Length > 2 ? "<alert>" + c[2] + "</alert>" : "") + "</component>";
					// The binary's only line states its version, which the component is expected
					// to report once flashed.
					zip.AddEntry(c[0] + ".bin", "VERSION=" + c[1]);
				}
				// Null selects the default header: compatible_version 4, model iX Camera, revision
				// B, release 1.3.0. A header passed in must leave the release element open for the
				// component list.
				zip.AddEntry("Manifest.xml", (release ?? "<release compatible_version='4' models='iX Camera' hw_revisions='B' release_version='1.3.0'>") + manifest + "</release>");
				// entries holds name and content pairs. UpdateEntry adds or replaces, so a pair
				// named like a component binary overwrites it, as Main.bin is overwritten in the
				// broken-flash test.
				for (int i = 0; i < entries.Length; i += 2)
				{
					zip.UpdateEntry(entries[i], entries[i + 1]);
				}
				zip.Save(file);
			}
			Program.FirmwareLibrary.AddFirmwareFile(file);
			return Program.FirmwareLibrary.FirmwareFiles.Single(s => s.Name == name + ".fwr");
		}

		private string Binary(string name, string text)
		{
			string file = Path.Combine(m_folder, name);
			File.WriteAllText(file, text);
			return file;
		}

		[Fact]
		public void ReleaseFlashesOnlyTheDifferingComponentsInTurnAndRereadsTheVersions()
		{
			IDeviceItem camera = Camera(41);
			// Boot matches camera 41's version, so only Main and FPGA differ.
			IFirmwareSet set = Release("release", null, new[] { "Main=1.3.0", "FPGA=01.05.0000", "Boot=2.0.0" });
			Assert.Contains(set, Program.FirmwareLibrary.GetCompatibleFirmware(camera));
			ConcurrentQueue<string> flashed = new ConcurrentQueue<string>();
			ConcurrentQueue<int> progress = new ConcurrentQueue<int>();
			// The queues are concurrent so the handler can add to them while the test thread reads
			// them afterwards.
			camera.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "UpdatingComponentData" && camera.UpdatingComponentData.Type != UpdatingComponentType.None)
					flashed.Enqueue(camera.UpdatingComponentData.Name + " " + camera.UpdatingComponentData.Type);
				if (e.PropertyName == "TotalUpdatesProgress")
					progress.Enqueue(camera.TotalUpdatesProgress);
			};

			// Update returns while the queue is still running, and any further Update or
			// UpdateComponent during that time must throw the busy exception.
			camera.Update(set);
			Assert.True(camera.IsUpdateInProgress);
			Assert.Throws<IDeviceItemBusyException>(() => camera.Update(set));
			Assert.Throws<IDeviceItemBusyException>(() => camera.UpdateComponent("Main", "main.bin"));

			Ends(camera, Finished);
			// Boot, already at 2.0.0, is left out, and Main comes before FPGA.
			Assert.Equal(new[] { "Main FirmwareComponent", "FPGA FirmwareComponent" }, flashed);
			Assert.Equal(100, progress.Last());
			// Sorting leaves the sequence unchanged only if progress never went down.
			Assert.Equal(progress.OrderBy(p => p), progress);
			Assert.Equal("Main=1.3.0 FPGA=01.05.0000 Boot=2.0.0", Versions(camera));
			Assert.False(camera.IsUpdateInProgress);
		}

		[Fact]
		public void AlertPausesTheQueueUntilContinuedOrCanceled()
		{
			IFirmwareSet set = Release("alert", null, new[] { "Main=1.3.0!Restart the camera", "FPGA=01.05.0000" });
			foreach (bool @continue in new[] { true, false })
			{
				IDeviceItem camera = Camera(@continue ? 42 : 43);
				camera.Update(set);
				Assert.True(SpinWait.SpinUntil(() => camera.IsAlertSet, 10000));
				Assert.Equal("Restart the camera", camera.AlertText);
				Assert.True(camera.IsUpdateInProgress);

				camera.SetAlertResponse(@continue);

				Ends(camera, @continue ? Finished : "Update canceled");
				Assert.False(camera.IsAlertSet);
				// FPGA follows the alerted Main, so it is expected at the new version only when
				// the queue continued.
				Assert.Equal(0, camera.CompareComponent("FPGA", @continue ? "01.05.0000" : "01.04.0007"));
			}
		}

		[Fact]
		public void PackageIsUploadedWhole_AndAModelThatDisconnectsIsLeftToShowItsProgress()
		{
			// The extra pair adds iX_1.3.0.pkg, whose lines list the versions the package brings,
			// FPGA among them, although the manifest names only Main.
			IFirmwareSet set = Release("package", null, new[] { "Main=1.3.0" }, "iX_1.3.0.pkg", "# package\nPACKAGE=1.3.0\nMain=1.3.0\nFPGA=01.05.0000");
			IDeviceItem camera = Camera(44);
			UpdatingComponent uploading = default(UpdatingComponent);
			camera.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "UpdatingComponentData" && camera.UpdatingComponentData.Type != UpdatingComponentType.None)
					uploading = camera.UpdatingComponentData;
			};
			camera.Update(set);
			Ends(camera, Finished);
			Assert.Equal(UpdatingComponentType.FirmwarePackage, uploading.Type);
			Assert.Equal("1.3.0", camera.FirmwarePackageComponent.ComponentVersion);
			Assert.Equal("Main=1.3.0 FPGA=01.05.0000 Boot=2.0.0", Versions(camera));

			// Camera 45 disconnects after the package, so its queue ends with a status pointing to
			// the device, followed by an alert.
			IDeviceItem disconnecting = Camera(45);
			disconnecting.Update(set);
			Ends(disconnecting, "Firmware uploaded, progress displayed on the device.");
			Assert.True(SpinWait.SpinUntil(() => disconnecting.IsAlertSet, 5000));
			Assert.StartsWith("Please follow the update progress on the display or LEDs of the device.", disconnecting.AlertText);
			disconnecting.SetAlertResponse(true);
			Assert.False(disconnecting.IsAlertSet);

			// The device asked to be reconnected: the next queue ends before flashing anything.
			disconnecting.UpdateComponent("Main", Binary("main-1.4.0.bin", "VERSION=1.4.0"));
			Ends(disconnecting, "Update failed.Please reconnect device");
			Assert.Equal("Main=1.3.0 FPGA=01.05.0000 Boot=2.0.0", Versions(disconnecting));
		}

		[Fact]
		public void FailingFlashIsTriedAgainUntilTheAttemptsLimitEndsTheQueue()
		{
			IDeviceItem camera = Camera(46);
			// Main.bin is replaced with text that has no version line, so flashing Main fails on
			// every attempt.
			IFirmwareSet set = Release("broken", null, new[] { "Main=1.3.0", "FPGA=01.05.0000" }, "Main.bin", "no version in here");
			// The devices list's private CamLoad instance is reached by reflection so that update
			// starts can be counted.
			ICamLoad camLoad = (ICamLoad)typeof(DevicesList).GetField("m_camLoad", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Program.DevicesList);
			int attempts = 0;
			ICamLoad.FWUpdateStateChangedHandler started = (s, e) => { if (e.DeviceID == 46) Interlocked.Increment(ref attempts); };
			camLoad.UpdateStarted += started;
			try
			{
				camera.Update(set);
				Ends(camera, "Update of Main Failed");
			}
			finally
			{
				camLoad.UpdateStarted -= started;
			}
			// All four starts belong to Main: the queue ends on its failure, so FPGA is never
			// started and no version changes.
			Assert.Equal(4, attempts);
			Assert.Equal("Main=1.2.0 FPGA=01.04.0007 Boot=2.0.0", Versions(camera));
		}

		[Fact]
		public void ComponentFlashedWithoutATargetVersionIsNotOfferedAgain()
		{
			UpdateEngine engine = new UpdateEngine(new FakeDeviceItem());
			engine.UpdateList = new List<UpdateListItem> { new UpdateListItem("Hist", Binary("hist.bin", "HIST"), "", false, false) };

			// Reports the first item as flashed successfully; the next call must then return null
			// rather than offer that item again.
			engine.ItemUpdated(engine.GetNextUpdateItem(null), true);

			Assert.Null(engine.GetNextUpdateItem(null));
		}

		[Fact]
		public void RefusedSetsLeaveTheCameraAsItWas()
		{
			IDeviceItem camera = Camera(47), packageCamera = Camera(48);
			// compatible_version is one above Program.MaxCompatibleFWRSetVersion, and the model is
			// given by model_ids instead of a name.
			IFirmwareSet newer = Release("newer", "<release compatible_version='" + (Program.MaxCompatibleFWRSetVersion + 1) +
				"' model_ids='0x96' hw_revisions='B' release_version='1.3.0'>", new[] { "Main=1.3.0" });
			// The set is compatible with the camera, yet Update throws before any queue starts, so
			// the camera is not left busy.
			Assert.True(newer.IsCompatible(camera));
			Assert.StartsWith("Selected firmware is incompatible with current version of Firmware Updater.",
				Assert.Throws<ArgumentException>(() => camera.Update(newer)).Message);
			Assert.False(camera.IsBusy);

			// A set of a web source that is not downloaded yet.
			IFirmwareSet remote = new FWRFirmwareSet(newer.Source, "http://127.0.0.1:9/", "remote", "remote.fwr", DateTime.Now, "iX Camera", null, "B");
			Assert.True(remote.NeedsDownload && remote.IsCompatible(packageCamera));
			Assert.Equal("Firmware file needs to be downloaded first", Assert.Throws<ArgumentException>(() => packageCamera.Update(remote)).Message);
			Assert.Throws<ArgumentException>(() => camera.Update(remote));

			IFirmwareSet other = Release("other", "<release compatible_version='4' models='645DF+ Body' release_version='2.4.0'>", new[] { "Body=2.4.0" });
			Assert.False(other.IsCompatible(camera));
			// A set for another model throws InvalidOperationException rather than
			// ArgumentException.
			Assert.Throws<InvalidOperationException>(() => camera.Update(other));
			Assert.Equal("Main=1.2.0 FPGA=01.04.0007 Boot=2.0.0", Versions(camera));
			Assert.Equal("Main=1.2.0 FPGA=01.04.0007 Boot=2.0.0", Versions(packageCamera));
		}

		[Fact]
		public void RawBinaryIsUploadedToTheChosenComponent()
		{
			IDeviceItem camera = Camera(49);
			using (BinaryFirmwareTypeSelection dialog = new BinaryFirmwareTypeSelection(camera, Binary("fpga.bin", "VERSION=01.06.0000")))
			{
				Assert.Equal(new[] { "Main", "FPGA", "Boot" }, dialog.m_listBoxComponents.Items.Cast<string>());
				dialog.m_listBoxComponents.SelectedItem = "FPGA";
				Assert.True(dialog.m_buttonUpload.Enabled);
				// Called as the button would call it. DialogResult becomes OK while the upload
				// keeps running, and Ends waits for the upload after the dialog is disposed.
				dialog.StartUpload();
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
			}
			Ends(camera, Finished);
			Assert.Equal("Main=1.2.0 FPGA=01.06.0000 Boot=2.0.0", Versions(camera));
		}

		/// <summary>
		/// The state icons are all the same placeholder art, so they are told apart by a resource manager
		/// that tags each with its resource name.
		/// </summary>
		private class TaggedIcons : ResourceManager
		{
			private readonly ResourceManager m_resources;

			public TaggedIcons(ResourceManager resources)
			{
				m_resources = resources;
			}

			public override object GetObject(string name, CultureInfo culture)
			{
				// COMPONENT_STATE_ names get a new 1×1 bitmap tagged with what follows that
				// 16-character prefix, e.g. COMPONENT_STATE_UPGRADE gives UPGRADE; all other
				// objects come from the real manager.
				return name.StartsWith("COMPONENT_STATE_") ? new Bitmap(1, 1) { Tag = name.Substring(16) } : m_resources.GetObject(name, culture);
			}

			public override string GetString(string name, CultureInfo culture)
			{
				return m_resources.GetString(name, culture);
			}
		}

		private static string[] Rows(VersionViewer viewer)
		{
			TableLayoutPanel table = (TableLayoutPanel)viewer.Controls[0].Controls[0];
			// Each row joins its cells in column order. A picture cell gives its image's tag, or
			// null when it has no image, which is why the Extra row ends in a space.
			return table.Controls.Cast<Control>().Where(c => table.GetCellPosition(c).Row > 0).GroupBy(c => table.GetCellPosition(c).Row)
				.OrderBy(g => g.Key).Select(g => string.Join(" ", g.OrderBy(c => table.GetCellPosition(c).Column)
					.Select(c => c is PictureBox ? (string)((PictureBox)c).Image?.Tag : c.Text))).ToArray();
		}

		[Fact]
		public void VersionViewerShowsInstalledAndOfferedVersionsWithTheirIcons()
		{
			IDeviceItem camera = Camera(50);
			// The names are upper case as on camera 50, and FPGA 01.09.0000 lies below the
			// installed 02.00.0000.
			IFirmwareSet set = Release("viewer", null, new[] { "FPGA=01.09.0000", "BOOT=1.0.0", "MAIN=1.3.0" });
			// The generated Resources class keeps its manager in the static resourceMan field;
			// setting that field routes lookups through TaggedIcons until it is restored in
			// finally.
			FieldInfo manager = typeof(Resources).GetField("resourceMan", BindingFlags.NonPublic | BindingFlags.Static);
			ResourceManager resources = Resources.ResourceManager;
			manager.SetValue(null, new TaggedIcons(resources));
			try
			{
				using (VersionViewer viewer = new VersionViewer())
				{
					viewer.SetUpViewer(camera, set);
					// Versions are shown shortened, 02.00.0000 as 2.0.0. Extra, which the set
					// lacks, gets -- and an empty icon cell.
					Assert.Equal(new[] { "MAIN 1.2.0 1.3.0 UPGRADE", "FPGA 2.0.0 1.9.0 DOWNGRADE", "BOOT 1.0.0 1.0.0 EQUALTO", "Extra 3.0 -- " }, Rows(viewer));

					// As the device panel does, the viewer is set up again when the updating component changes.
					string[] installing = null;
					camera.PropertyChanged += (s, e) =>
					{
						if (e.PropertyName == "UpdatingComponentData" && installing == null)
						{
							viewer.SetUpViewer(camera, set);
							installing = Rows(viewer);
						}
					};
					camera.Update(set);
					// At the first change FPGA is the component being installed, so its icon reads
					// INSTALLING while MAIN still shows UPGRADE.
					Assert.Equal(new[] { "MAIN 1.2.0 1.3.0 UPGRADE", "FPGA 2.0.0 1.9.0 INSTALLING" }, installing.Take(2));
					Ends(camera, Finished);
				}
			}
			finally
			{
				manager.SetValue(null, resources);
			}
		}
	}
}
