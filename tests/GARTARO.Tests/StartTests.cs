/*
 * Checks what Program.Initialize builds when it is started as Main starts it. Each test gets its
 * own StandIns with a two-camera CamLoad description and an empty app subfolder. Start runs
 * Initialize, and Dispose shuts Program down and deletes the folder. The tests read back
 * Program.Config, the order of sources in the firmware library and the devices list; one of them
 * rewrites the description while the program runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using GARTARO.CamLoad.Enums;
using GARTARO.FirmwareUpdater;
using GARTARO.FirmwareUpdater.Interfaces;
using Ionic.Zip;
using Xunit;

namespace GARTARO.Tests
{
	/// <summary>
	/// The start as Main does it: Program.Initialize on an application folder holding the config,
	/// with the cameras from a CamLoad description and no digital back, then Program.Shutdown.
	/// </summary>
	[Collection("CamLoad")]
	public class StartTests : IDisposable
	{
		/// <summary>
		/// The second Device begins with the exact text the unplug test cuts at, two leading spaces
		/// included, so its indentation must stay as it is.
		/// </summary>
		private const string TwoCameras = @"<CamLoadDevices>
  <Device id='31' name='iX Camera' manufacturer='Example Imaging' type='CAMLOAD_DEVICE_TYPE_INDUSTRIAL_CAMERA'>
    <Model name='iX Camera' type='CAMLOAD_MODEL_TYPE_CAMBODY_iX' modelId='150' serial='IX000123' hardwareRevision='B'>
      <Component name='Main' version='1.2.0' /><Component name='FPGA' version='1.4.7' />
    </Model>
  </Device>
  <Device id='32' name='645DF+' manufacturer='Example Imaging' type='CAMLOAD_DEVICE_TYPE_VERTGRIP_DIRECT'>
    <Model name='645DF+ Body' type='CAMLOAD_MODEL_TYPE_CAMBODY_645DFPLUS' modelId='3' serial='DF123456' hardwareRevision='2'>
      <Component name='Body' version='2.3.1' />
    </Model>
  </Device>
</CamLoadDevices>";

		/// <summary>
		/// Field initializers run before the constructor body, so the folder and both environment
		/// variables exist before m_app is derived from the folder.
		/// </summary>
		private readonly StandIns m_standIns = new StandIns(TwoCameras);
		private readonly string m_app;

		public StartTests()
		{
			m_app = Path.Combine(m_standIns.Folder, "app");
			Directory.CreateDirectory(m_app);
		}

		public void Dispose()
		{
			m_standIns.Dispose();
		}

		/// <summary>
		/// A web source in a folder (file: address) whose update list names one package of its own.
		/// </summary>
		private string WebSource(string name)
		{
			// Each source is a subfolder named after it. For example, "other" holds an
			// update_list.xml naming other.fwr, with that package saved beside it.
			string site = Path.Combine(m_standIns.Folder, name);
			Directory.CreateDirectory(site);
			File.WriteAllText(Path.Combine(site, "update_list.xml"), "<update_list compatible_version='1'><family models='iX Camera'><generation>" +
				"<fwr_file version='1.0'>" + name + ".fwr</fwr_file></generation></family></update_list>");
			Package(Path.Combine(site, name + ".fwr"));
			return new Uri(site + "/").AbsoluteUri;
		}

		private static void Package(string file)
		{
			using (ZipFile zip = new ZipFile())
			{
				zip.AddEntry("Manifest.xml", "<release compatible_version='1' models='iX Camera' release_version='1.0'></release>");
				zip.Save(file);
			}
		}

		[Fact]
		public void ConfigFileIsReadIntoProgramConfig()
		{
			// Mirror is selected rather than the first server, so the checks can tell the selected
			// name apart from list order.
			File.WriteAllText(Path.Combine(m_app, "FirmwareUpdater.cfg"), @"<config><server_list selected='Mirror' allow_binaries='true'>
  <server name='Main'>http://127.0.0.1:1/</server><server name='Mirror'>http://127.0.0.1:2/</server>
  <quick_serial_numbers><serialNumber name='Demo body' value='DF000001' /></quick_serial_numbers>
</server_list></config>");

			m_standIns.Start(m_app);

			Assert.Equal("Mirror", Program.Config.SelectedServerName);
			Assert.Equal(new[] { "Main=http://127.0.0.1:1/", "Mirror=http://127.0.0.1:2/" }, Program.Config.ServersList.Select(s => s.Key + "=" + s.Value));
			Assert.True(Program.Config.EnableBinaries);
			Assert.Equal("Demo body=DF000001", Program.Config.QuickAccessSerialNumbers.Select(s => s.Name + "=" + s.SerialNumber).Single());
			Assert.True(File.Exists(Path.Combine(m_app, "FirmwareUpdater.log")));
		}

		/// <summary>
		/// The default server cannot be reached here, so it serves from the update list cached
		/// under the application folder by an earlier run.
		/// </summary>
		[Fact]
		public void LibraryPutsLocalSourceThenSelectedServerAheadOfDefault_OtherServersAfter()
		{
			// A cached update list under the default server's host name, naming default.fwr, which
			// neither web source offers.
			string cache = Path.Combine(m_app, "Cache", "updates.firmware-updater.example");
			Directory.CreateDirectory(cache);
			File.WriteAllText(Path.Combine(cache, "update_list.xml"), "<update_list compatible_version='1'><family models='iX Camera'><generation>" +
				"<fwr_file version='1.0'>default.fwr</fwr_file></generation></family></update_list>");
			// Other comes before Selected in the config, so Selected ranking first comes from the
			// selection and not from file order.
			File.WriteAllText(Path.Combine(m_app, "FirmwareUpdater.cfg"), "<config><server_list selected='Selected'><server name='Other'>" +
				WebSource("other") + "</server><server name='Selected'>" + WebSource("selected") + "</server></server_list></config>");

			m_standIns.Start(m_app);
			string dropped = Path.Combine(m_standIns.Folder, "dropped.fwr");
			Package(dropped);
			Program.FirmwareLibrary.AddFirmwareFile(dropped);

			// Each source here offers exactly one package, so each source name appears once.
			Assert.Equal(new[] { "User_added_File", "Selected", "Firmware Update Server", "Other" },
				Program.FirmwareLibrary.FirmwareFiles.Select(s => s.Source.Name));
		}

		[Fact]
		public void EachCameraModelBecomesADeviceItem_AnUnpluggedOneLeavesAndIsDisposed()
		{
			m_standIns.Start(m_app);

			IDeviceItem[] items = Program.DevicesList.Devices.ToArray();
			Assert.All(items, item => Assert.IsType<CamLoadDeviceItem>(item));
			Assert.Equal(new[] { "Example Imaging iX Camera IX000123 150 CAMLOAD_MODEL_TYPE_CAMBODY_iX via iX Camera: Main 1.2.0, FPGA 1.4.7",
				"Example Imaging 645DF+ Body DF123456 3 CAMLOAD_MODEL_TYPE_CAMBODY_645DFPLUS via 645DF+: Body 2.3.1" },
				items.Select(d => string.Format("{0} {1} {2} {3} {4} via {5}: {6}", d.ModelManufacturer, d.ModelName, d.SerialNumber, d.ModelId, d.ModelType,
					d.DeviceName, string.Join(", ", d.FirmwareComponents.Select(c => c.ComponentName + " " + c.ComponentVersion)))));

			// Keeps the text up to the second Device and closes the root element again, so only
			// the iX camera remains; the running program is expected to notice the change.
			File.WriteAllText(m_standIns.Devices, TwoCameras.Substring(0, TwoCameras.IndexOf("  <Device id='32'")) + "</CamLoadDevices>");

			// The devices list posts the CamLoad events to the dispatcher of its own thread.
			Assert.True(SpinWait.SpinUntil(() =>
			{
				// Each pass pushes a nested frame that ends when a Background item runs. Work
				// queued at higher priority on this thread, such as the posted CamLoad events,
				// therefore runs before the count is read.
				DispatcherFrame frame = new DispatcherFrame();
				Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
				Dispatcher.PushFrame(frame);
				return Program.DevicesList.Devices.Count == 1;
			}, 5000));
			// The camera that stays keeps its object, so the list drops the unplugged item instead
			// of rebuilding.
			Assert.Same(items[0], Program.DevicesList.Devices[0]);
			Assert.True(items[1].IsDisposed);
			Assert.Empty(items[1].Services());
		}
	}
}
