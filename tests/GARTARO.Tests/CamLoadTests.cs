using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GARTARO.CamLoad;
using GARTARO.CamLoad.Enums;
using Xunit;

namespace GARTARO.Tests
{
	/// <summary>
	/// The CamLoad wrapper over the native stand-in, with two cameras described in a temp folder
	/// that CAMLOAD_DEVICES points at.
	/// </summary>
	public class CamLoadTests : IDisposable
	{
		/// <summary>
		/// Device 7 has one model that takes packages, needs a serial upgrade and has one service.
		/// Device 9 has two models, Body and Lens, each with a single component.
		/// </summary>
		private const string Devices = @"<CamLoadDevices>
  <Device id='7' name='iX Camera' manufacturer='Example' type='CAMLOAD_DEVICE_TYPE_INDUSTRIAL_CAMERA'>
    <Model name='iX' type='CAMLOAD_MODEL_TYPE_CAMBODY_iX' modelId='150' serial='IX000123' serialRule='IX[0-9]{6}'
           packageSupport='true' packageVersion='1.0.0' disconnectsAfterPackage='true' serialUpgradeRequired='true'>
      <Component name='Main' version='1.2.0' />
      <Component name='FPGA' version='01.04.0007' />
      <Service name='Shutter' type='iX_DEVICE_SERVICE_FP_SHUTTER' />
    </Model>
  </Device>
  <Device id='9' name='645DF+' manufacturer='Example' type='CAMLOAD_DEVICE_TYPE_VERTGRIP_DIRECT'>
    <Model name='Body' type='CAMLOAD_MODEL_TYPE_CAMBODY_645DFPLUS' modelId='3' serial='DF1'><Component name='Body' version='2.3.1' /></Model>
    <Model name='Lens' type='CAMLOAD_MODEL_TYPE_LENS_GENERIC' modelId='80' serial='LS1'><Component name='Lens' version='1.1.0' /></Model>
  </Device>
</CamLoadDevices>";

		private readonly StandIns m_standIns = new StandIns(Devices);
		private readonly List<CamLoadEventArgs> m_events = new List<CamLoadEventArgs>();
		private readonly GARTARO.CamLoad.CamLoad m_camLoad;

		public CamLoadTests()
		{
			m_camLoad = new GARTARO.CamLoad.CamLoad();
			// Record is subscribed to each specific event, so all of them land in the one list in
			// arrival order.
			m_camLoad.UpdateStarted += Record;
			m_camLoad.UpdateProgressChanged += Record;
			m_camLoad.UpdateNewStatusMessage += Record;
			m_camLoad.UpdateSuccess += Record;
			m_camLoad.UpdateFailure += Record;
			m_camLoad.UpdateReconnectRequired += Record;
			m_camLoad.UpdateStopped += Record;
			m_camLoad.DeviceAdded += Record;
			m_camLoad.DeviceRemoved += Record;
			m_camLoad.CamLoadEvent += (sender, args) =>
			{
				// Only the model-data-changed type is taken from the general event, because the
				// serial test expects WaitFor(...).Single() to find exactly one recorded event.
				if (args.Type == EnumCamLoadEventType.CAMLOAD_EVENT_DEVICE_MODEL_DATA_CHANGED)
				{
					Record(sender, args);
				}
			};
		}

		public void Dispose()
		{
			m_camLoad.Dispose();
			m_standIns.Dispose();
		}

		private void Record(object sender, CamLoadEventArgs args)
		{
			// Events can be raised on another thread while WaitFor reads the list, so both take
			// this lock.
			lock (m_events)
			{
				m_events.Add(args);
			}
		}

		/// <summary>The events so far, once one of the given type has arrived.</summary>
		private List<CamLoadEventArgs> WaitFor(EnumCamLoadEventType type)
		{
			// 250 tries of 20 ms give about five seconds before the TimeoutException.
			for (int i = 0; i < 250; i++)
			{
				lock (m_events)
				{
					if (m_events.Any(e => e.Type == type))
					{
						// A copy is returned so that later events cannot change the list while a
						// test asserts on it.
						return new List<CamLoadEventArgs>(m_events);
					}
				}
				Thread.Sleep(20);
			}
			throw new TimeoutException("No " + type);
		}

		[Fact]
		public void DescriptionGivesDevicesModelsComponentsAndServices()
		{
			Assert.Equal(new uint[] { 7, 9 }, m_camLoad.ConnectedDevicesIds);
			Assert.Equal(new[] { "Body", "Lens" }, m_camLoad.GetDevice(9).Models.Select(m => m.Name));
			ICamLoadModel model = m_camLoad.ConnectedDevices[0].Models[0];
			Assert.Equal(EnumCamLoadDeviceType.CAMLOAD_MODEL_TYPE_CAMBODY_iX, model.Type);
			Assert.Equal(150u, model.ModelId);
			// The description gives FPGA as 01.04.0007; the user-friendly form drops the leading
			// zeros to 1.4.7.
			Assert.Equal(new[] { "Main 1.2.0", "FPGA 1.4.7" }, model.FirmwareComponents.Select(c => c.Name + " " + c.VersionUserFriendly));
			Assert.Equal(EnumDeviceServiceType.iX_DEVICE_SERVICE_FP_SHUTTER, m_camLoad.GetServicesForDevice(7).Single().Type);
		}

		[Fact]
		public void ComponentUpdateInstallsTheBinarysVersionWithItsEventsInOrder()
		{
			m_camLoad.UpdateFirmware(m_standIns.Write("main.bin", "VERSION=1.3.0"), 7, "iX", "Main");

			List<CamLoadEventArgs> events = WaitFor(EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_STOPPED);
			// Distinct keeps the first appearance of each type, so repeated progress events
			// collapse and the array checks the order in which each type first arrived.
			Assert.Equal(new[] { EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_STARTED, EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_PROGRESS,
				EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_STATUS_UPDATED, EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_SUCCESSFUL,
				EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_STOPPED }, events.Select(e => e.Type).Distinct().ToArray());
			Assert.Equal(100u, events.OfType<CamLoadFirmwareUpdateProgressChangedEventArgs>().Last().Progress);
			Assert.Equal("1.3.0", m_camLoad.GetModel(7, 0).FirmwareComponents[0].Version);
		}

		[Fact]
		public void PackageUploadInstallsItsVersionsAndAsksForAReconnect()
		{
			m_camLoad.UpdateFirmwarePackage(m_standIns.Write("package.bin", "PACKAGE=2.0.0\nMain=1.5.0\nFPGA=2.0.1"), 7, "iX");

			List<CamLoadEventArgs> events = WaitFor(EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_STOPPED);
			// The model declares disconnectsAfterPackage, so the reconnect request is the event
			// just before UPDATE_STOPPED.
			Assert.Equal(EnumCamLoadEventType.CAMLOAD_EVENT_RECONNECT_NEEDED, events[events.Count - 2].Type);
			Assert.Equal("2.0.0", m_camLoad.GetModel(7, 0).FirmwarePackageVersion);
			// The versions follow the component order Main, FPGA, taken from the package lines.
			Assert.Equal(new[] { "1.5.0", "2.0.1" }, m_camLoad.GetFirmwareVersions(7, 0, false));
		}

		[Fact]
		public void BinaryWithoutAVersionFailsAndLeavesTheComponent()
		{
			// Device 9, model index 1, component 0 is the Lens component at 1.1.0.
			m_camLoad.UpdateFirmware(m_standIns.Write("empty.bin", "no version here"), 9, 1, 0);

			List<CamLoadEventArgs> events = WaitFor(EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_STOPPED);
			Assert.Contains(events, e => e.Type == EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_FAILURE && e.DeviceID == 9 && e.ModelIndex == 1);
			Assert.DoesNotContain(events, e => e.Type == EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_SUCCESSFUL);
			Assert.Equal("1.1.0", m_camLoad.GetFirmwareVersions(9, "Lens", false).Single());
		}

		[Fact]
		public void VersionsCompareNumericallyAndFormatWithoutLeadingZeros()
		{
			// 1.10.0 against the installed Main 1.2.0 gives 1: the parts compare as numbers, 10
			// above 2, where a text comparison would put 1.10 first.
			Assert.Equal(1, m_camLoad.CompareFWComponentVersion(7, "iX", "Main", "1.10.0"));
			// 1.1.9 is below the installed 1.2.0, so the result is -1.
			Assert.Equal(-1, m_camLoad.CompareFWComponentVersion(7, 0, 0, "1.1.9"));
			// 1.4.7 equals the installed 01.04.0007 once leading zeros are ignored, so the result
			// is 0.
			Assert.Equal(0, m_camLoad.CompareFWComponentVersion(7, 0, 1, "1.4.7"));
			Assert.Equal("1.4.7", m_camLoad.FormatToUserFriendlyFWComponentVersion(7, "iX", "FPGA", "01.04.0007"));
		}

		[Fact]
		public void SerialNumberFollowsTheModelsRuleAndTheUpgradeClearsTheRequest()
		{
			// The model's rule IX[0-9]{6} needs six digits; IX12 has two.
			Assert.False(m_camLoad.IsSerialNumberValid(7, "iX", "IX12"));
			Assert.Throws<CamLoadException>(() => m_camLoad.UpgradeSerialNumber(7, 0, "IX12"));
			Assert.True(m_camLoad.IsSerialNumberValid(7, 0, "IX654321"));

			m_camLoad.UpgradeSerialNumber(7, "iX", "IX654321");

			// The upgrade raises exactly one recorded event, for device 7.
			CamLoadEventArgs changed = WaitFor(EnumCamLoadEventType.CAMLOAD_EVENT_DEVICE_MODEL_DATA_CHANGED).Single();
			Assert.Equal(7u, changed.DeviceID);
			ICamLoadModel model = m_camLoad.GetModel(7, 0);
			Assert.Equal("IX654321", model.SerialNumber);
			Assert.False(model.IsSerialUpgradeRequired);
		}

		[Fact]
		public void ShutterServiceReadsTheFilesSerialAndUploadsOnlyToItsCamera()
		{
			ICamLoadService service = m_camLoad.GetServicesForDevice(7).Single();
			string file = m_standIns.Write("shutter.txt", "SERIAL=IX000123\nDELAY=12");
			// The mutable string starts as "old" so the test can show that the action overwrote it
			// with the file's serial.
			StringBuilder serial = new StringBuilder("old");
			ServiceActionLauncher launcher = service.CreateActionLauncher(EnumDeviceServiceAction.iX_DEVICE_SERVICE_FP_SHUTTER_ACTION_GET_FILE_SERIAL);
			launcher.AddString(file);
			launcher.AddMutableString(serial);
			launcher.Perform();
			Assert.Equal("IX000123", serial.ToString());

			launcher = service.CreateActionLauncher(EnumDeviceServiceAction.iX_DEVICE_SERVICE_FP_SHUTTER_ACTION_UPLOAD_PARAMS);
			launcher.AddString(file);
			launcher.Perform();
			// The upload writes the file's values into the device description file.
			Assert.Contains("DELAY=12", File.ReadAllText(m_standIns.Devices));

			launcher = service.CreateActionLauncher(EnumDeviceServiceAction.iX_DEVICE_SERVICE_FP_SHUTTER_ACTION_UPLOAD_PARAMS);
			// IX999999 is not this camera's serial IX000123, so Perform throws.
			launcher.AddString(m_standIns.Write("other.txt", "SERIAL=IX999999"));
			Assert.Throws<CamLoadException>(() => launcher.Perform());

			// A second Dispose frees nothing again.
			((IDisposable)launcher).Dispose();
			((IDisposable)launcher).Dispose();
		}

		[Fact]
		public void EditingTheDescriptionUnplugsAndPlugsACamera()
		{
			// Cutting the text before device 9 and closing the root leaves a description with only
			// device 7.
			m_standIns.Write("devices.xml", Devices.Substring(0, Devices.IndexOf("  <Device id='9'")) + "</CamLoadDevices>");
			Assert.Equal(9u, WaitFor(EnumCamLoadEventType.CAMLOAD_EVENT_DEVICE_DISCONNECTED).Last().DeviceID);
			Assert.Equal(new uint[] { 7 }, m_camLoad.ConnectedDevicesIds);

			// Writing the full description back brings device 9 and its two models back.
			m_standIns.Write("devices.xml", Devices);
			Assert.Equal(9u, WaitFor(EnumCamLoadEventType.CAMLOAD_EVENT_DEVICE_CONNECTED).Last().DeviceID);
			Assert.Equal(2u, m_camLoad.GetModelsCount(9));
		}

		[Fact]
		public void UnknownDeviceModelOrComponentGivesCamLoadException()
		{
			// In turn: an unknown device id, a model name device 9 does not have, a component the
			// iX model does not have, and a package upload to device 9, whose models do not
			// declare packageSupport.
			Assert.Throws<CamLoadException>(() => m_camLoad.GetDevice(42));
			Assert.Throws<CamLoadException>(() => m_camLoad.GetComponentNames(9, "Grip"));
			Assert.Throws<CamLoadException>(() => m_camLoad.UpdateFirmware("main.bin", 7, "iX", "Lens"));
			Assert.Throws<CamLoadException>(() => m_camLoad.UpdateFirmwarePackage("package.bin", 9, 0u));
		}
	}
}
