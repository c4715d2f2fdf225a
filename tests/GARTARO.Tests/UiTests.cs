using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using GARTARO.CamLoad;
using GARTARO.CamLoad.Enums;
using GARTARO.FirmwareUpdater;
using GARTARO.FirmwareUpdater.CrashHandlers;
using GARTARO.FirmwareUpdater.Properties;
using Xunit;

namespace GARTARO.Tests
{
	/// <summary>
	/// Resources and the dialogs that run under Mono: forms are constructed, never shown, and the
	/// methods their buttons call are called directly. Camera jobs start as Main does, with a
	/// description in a temp folder that CAMLOAD_DEVICES points at.
	/// </summary>
	[Collection("CamLoad")]
	public class UiTests : IDisposable
	{
		private const string Devices = @"<CamLoadDevices>
  <Device id='4' name='iX Camera' manufacturer='Example' type='CAMLOAD_DEVICE_TYPE_INDUSTRIAL_CAMERA'>
    <Model name='iX' type='CAMLOAD_MODEL_TYPE_CAMBODY_iX' modelId='150' serial='IX000123' programming='true'>
      <Component name='Main' version='1.2.0' />
      <Component name='FPGA' version='1.0.0' />
      <Service name='Shutter' type='iX_DEVICE_SERVICE_FP_SHUTTER' />
    </Model>
  </Device>
</CamLoadDevices>";

		private readonly StandIns m_standIns = new StandIns(Devices);

		public void Dispose()
		{
			m_standIns.Dispose();
		}

		/// <summary>
		/// Starts as Main does, with one camera and no digital back, and returns the camera's item.
		/// </summary>
		private CamLoadDeviceItem StartWithCamera()
		{
			m_standIns.Start(m_standIns.Folder);
			return Program.DevicesList.Devices.OfType<CamLoadDeviceItem>().Single();
		}

		/// <summary>
		/// The dialog gets the service the way MainWindow.UpdateMaintenanceMenu finds it.
		/// </summary>
		private ShutterParamsDialog OpenShutterDialog(string file)
		{
			ICamLoadService service = StartWithCamera().Services().Single(s => s.Type == EnumDeviceServiceType.iX_DEVICE_SERVICE_FP_SHUTTER);
			return new ShutterParamsDialog(service, file);
		}

		[Fact]
		public void ResourcesAndFormLayoutsLoad()
		{
			Assert.Equal(new Size(16, 16), Resources.DEVICEICON_iX.Size);
			Assert.Equal(new Size(16, 16), Resources.FWRIcon.Size);
			Assert.Equal("update_list.xml", Resources.UPDATE_LIST_FILE_NAME);
			// MainWindow needs WPF, so its icon is read without constructing it.
			Assert.IsType<Icon>(new ComponentResourceManager(typeof(MainWindow)).GetObject("$this.Icon"));

			using (CrashReportDialog dialog = new CrashReportDialog(new Exception("test")))
			{
				Assert.Equal("Firmware Updater - Crash Report", dialog.Text);
				Assert.Equal(new Size(460, 389), dialog.ClientSize);
			}
		}

		[Fact]
		public void AboutBoxShowsProductNameAndVersion()
		{
			using (AboutBox about = new AboutBox())
			{
				Assert.Equal("Northwind Firmware Updater", about.m_labelProductName.Text);
				Assert.Equal("Version " + typeof(AboutBox).Assembly.GetName().Version, about.m_labelVersion.Text);
			}
		}

		[Fact]
		public void ShutterDialogShowsTheFilesSerialAndUploadsIt()
		{
			string file = m_standIns.Write("shutter.txt", "SERIAL=IX000123\nDELAY=12\n");
			using (ShutterParamsDialog dialog = OpenShutterDialog(file))
			{
				Assert.Equal("IX000123", dialog.m_labelSerialNumber.Text);
				Assert.True(dialog.m_buttonUpload.Enabled);

				dialog.Upload();

				Assert.Equal("Shutter parameters uploaded.", dialog.m_labelStatus.Text);
				Assert.Contains("DELAY=12", File.ReadAllText(m_standIns.Devices));
			}
		}

		[Fact]
		public void ShutterDialogReportsAMissingFile()
		{
			using (ShutterParamsDialog dialog = OpenShutterDialog(Path.Combine(m_standIns.Folder, "missing.txt")))
			{
				Assert.StartsWith("Cannot read missing.txt:", dialog.m_labelStatus.Text);
				Assert.Equal("", dialog.m_labelSerialNumber.Text);
				Assert.False(dialog.m_buttonUpload.Enabled);
			}
		}
	}
}
