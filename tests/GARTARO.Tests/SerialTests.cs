using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using GARTARO.CamLoad;
using GARTARO.FirmwareUpdater;
using GARTARO.FirmwareUpdater.Components__WPF_;
using Xunit;

namespace GARTARO.Tests
{
	/// <summary>
	/// The serial-number upgrade: the program's start code builds the devices list from a camera
	/// that requires a new serial number (description in a temp folder that CAMLOAD_DEVICES points
	/// at), and a config file with quick serial numbers. SerialNumberSelectorViewModel's device and
	/// command need WPF's CommandManager, which Mono lacks, so only its config part is run here.
	/// </summary>
	public class SerialTests : IDisposable
	{
		private const string Devices = @"<CamLoadDevices>
  <Device id='5' name='iX Camera' manufacturer='Example' type='CAMLOAD_DEVICE_TYPE_INDUSTRIAL_CAMERA'>
    <Model name='iX' type='CAMLOAD_MODEL_TYPE_CAMBODY_iX' modelId='150' serial='OLD1' serialRule='IX[0-9]{6}' serialUpgradeRequired='true'>
      <Component name='Main' version='1.2.0' />
    </Model>
  </Device>
</CamLoadDevices>";

		private const string Config = @"<config><server_list>
  <quick_serial_numbers>
    <serialNumber name='Service body' value='IX000001' />
    <serialNumber name='No value' />
  </quick_serial_numbers>
</server_list></config>";

		private readonly StandIns m_standIns = new StandIns(Devices);
		private readonly CamLoadDeviceItem m_item;

		public SerialTests()
		{
			m_standIns.Write("FirmwareUpdater.cfg", Config);
			m_standIns.Start(m_standIns.Folder);
			m_item = Program.DevicesList.Devices.OfType<CamLoadDeviceItem>().Single();
		}

		public void Dispose()
		{
			m_standIns.Dispose();
		}

		[Fact]
		public void UpgradeClearsTheRequestAndShowsTheNewSerialNumber()
		{
			Assert.True(m_item.IsSerialNumberUpgradeRequired);
			using (ManualResetEventSlim cleared = new ManualResetEventSlim())
			{
				// Raised on the CamLoad library's thread, which catches what a handler throws.
				m_item.PropertyChanged += (sender, args) =>
				{
					if (args.PropertyName == "IsSerialNumberUpgradeRequired")
					{
						cleared.Set();
					}
				};
				// Lower case is accepted: the item upper-cases before asking CamLoad.
				Assert.True(m_item.IsSerialNumberValid("ix123456"));
				m_item.UpgradeSerialNumber("ix123456");

				Assert.True(cleared.Wait(5000));
			}
			Assert.False(m_item.IsSerialNumberUpgradeRequired);
			Assert.Equal("IX123456", m_item.SerialNumber);
		}

		[Fact]
		public void InvalidSerialNumberGivesArgumentExceptionAndKeepsTheRequest()
		{
			Assert.False(m_item.IsSerialNumberValid("IX12"));
			Assert.False(m_item.IsSerialNumberValid(null));

			ArgumentException ex = Assert.Throws<ArgumentException>(() => m_item.UpgradeSerialNumber("IX12"));

			Assert.IsType<CamLoadException>(ex.InnerException);
			Assert.True(m_item.IsSerialNumberUpgradeRequired);
			Assert.Equal("OLD1", m_item.SerialNumber);
		}

		[Fact]
		public void SelectorOffersTheConfigsQuickSerialNumbers()
		{
			SerialNumberSelectorViewModel model = new SerialNumberSelectorViewModel(null);

			// An entry without a value is skipped.
			SerialNumberSelectorViewModel.SerialNumberData quick = model.QuickAccessSerialNumbers.Single();
			Assert.Equal("Service body", quick.Name);
			Assert.Equal("IX000001", quick.SerialNumber);
			// Without a device nothing can be entered.
			Assert.False(model.EnterSerialNumberCommand.CanExecute(quick.SerialNumber));
		}
	}
}
