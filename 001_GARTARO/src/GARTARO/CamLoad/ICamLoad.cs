/*
 * Declares the top-level CamLoad contract, which is also disposable. It lists connected devices by
 * id and gives access to their models, components and services. Firmware, version and
 * serial-number calls all take a device id plus either a model index or a model name, with an
 * optional component index or name. Ten events report device list changes and firmware update
 * progress, and each is paired with a public raise_ method.
 */
using System.Collections.Generic;

namespace GARTARO.CamLoad
{
	/************************************************************************/
	/* ICamLoad Interface                                                    */
	/* CamLoad is the most important class since it provides access to all CamLoad-managed
	/* interface exposes all needed functions and properties to run CamLoad framework
	/************************************************************************/
	public interface ICamLoad : System.IDisposable
	{
		string LogFileName
		{
			get;
			set;
		}
		bool EnableDebugLog
		{
			get;
			set;
		}
		/// <summary>
		/// Read-only, with no setter; keeping it in step with ConnectedDevicesIds and
		/// ConnectedDevices is left to implementations.
		/// </summary>
		uint ConnectedDevicesCount
		{
			get;
		}
		List<uint> ConnectedDevicesIds { get; }
		List<ICamLoadDevice> ConnectedDevices { get; }
		ICamLoadDevice GetDevice(uint deviceId);
		/// <summary>
		/// Takes no arguments and returns nothing, so any effect can only be seen through the
		/// members above or the events below.
		/// </summary>
		void Refresh();
		void SetLogMsgFileName(string name);
		string GetLogMsgFileName();
		void SetLogMsgDebugEnabled(bool enabled);
		bool GetLogMsgDebugEnabled();

		/// <summary>
		/// Each overload pair differs only in how the model and component are named, by index or by
		/// string; the same pattern repeats through IsSerialNumberValid.
		/// </summary>
		void UpdateFirmware(string filePath, uint devId, uint modelIndex, uint componentIndex);
		void UpdateFirmware(string filePath, uint devId, string modelName, string componentName);
		/// <summary>
		/// The package variants name a model but no component.
		/// </summary>
		void UpdateFirmwarePackage(string filePath, uint devId, uint modelIndex);
		void UpdateFirmwarePackage(string filePath, uint devId, string modelName);

		uint GetModelsCount(uint deviceId);
		ICamLoadModel GetModel(uint deviceId, uint modelIndex);
		List<string> GetComponentNames(uint devId, uint modelIndex);
		List<string> GetComponentNames(uint devId, string modelName);

		List<string> GetFirmwareVersions(uint devId, uint modelIndex, bool userFriendly);
		List<string> GetFirmwareVersions(uint devId, string modelName, bool userFriendly);

		/// <summary>
		/// Returns short, while ICamLoadFirmwareComponent.Compare returns int; this interface does
		/// not define what the sign means.
		/// </summary>
		short CompareFWComponentVersion(uint devId, uint modelIndex, uint componentIndex, string InputVersionString);
		short CompareFWComponentVersion(uint devId, string modelName, string componentName, string InputVersionString);
		string FormatToUserFriendlyFWComponentVersion(uint devId, uint modelIndex, uint componentIndex, string InputVersionString);
		string FormatToUserFriendlyFWComponentVersion(uint devId, string modelName, string componentName, string InputVersionString);
		void UpgradeSerialNumber(uint deviceId, string modelName, string serialNumber);
		void UpgradeSerialNumber(uint deviceId, uint modelIndex, string serialNumber);
		bool IsSerialNumberValid(uint deviceId, string modelName, string serialNumber);
		bool IsSerialNumberValid(uint deviceId, uint modelIndex, string serialNumber);
		List<ICamLoadService> GetServicesForDevice(uint deviceId);

		/// <summary>
		/// The delegates are nested in the interface, so outside code refers to them as
		/// ICamLoad.CamLoadEventHandler and so on.
		/// </summary>
		public delegate void CamLoadEventHandler(object sender, CamLoadEventArgs args);
		public delegate void DeviceListChangedHandler(object sender, CamLoadDeviceListChangedEventArgs args);
		public delegate void FWUpdateStateChangedHandler(object sender, CamLoadFirmwareUpdateStateChangedEventArgs args);
		public delegate void FWUpdateProgressChangedHandler(object sender, CamLoadFirmwareUpdateProgressChangedEventArgs args);
		/// <summary>
		/// The raise_ methods are interface members, so any holder of an ICamLoad reference can
		/// fire these events, not only the implementing class.
		/// </summary>
		event CamLoadEventHandler CamLoadEvent;
		void raise_CamLoadEvent(object sender,
			GARTARO.CamLoad.CamLoadEventArgs args);
		/// <summary>
		/// DeviceAdded and DeviceRemoved share one delegate and one args type, so a handler
		/// attached to both cannot tell them apart by signature alone.
		/// </summary>
		event DeviceListChangedHandler DeviceAdded;
		void raise_DeviceAdded(object sender,
			GARTARO.CamLoad.CamLoadDeviceListChangedEventArgs args);
		event DeviceListChangedHandler DeviceRemoved;
		void raise_DeviceRemoved(object sender,
			GARTARO.CamLoad.CamLoadDeviceListChangedEventArgs args);
		/// <summary>
		/// Six events share FWUpdateStateChangedHandler: Started, Stopped, Success, Failure,
		/// NewStatusMessage and ReconnectRequired.
		/// </summary>
		event FWUpdateStateChangedHandler UpdateStarted;
		void raise_UpdateStarted(object sender,
			GARTARO.CamLoad.CamLoadFirmwareUpdateStateChangedEventArgs args);
		event FWUpdateStateChangedHandler UpdateStopped;
		void raise_UpdateStopped(object sender,
			GARTARO.CamLoad.CamLoadFirmwareUpdateStateChangedEventArgs args);
		event FWUpdateStateChangedHandler UpdateSuccess;
		void raise_UpdateSuccess(object sender,
			GARTARO.CamLoad.CamLoadFirmwareUpdateStateChangedEventArgs args);
		event FWUpdateStateChangedHandler UpdateFailure;
		void raise_UpdateFailure(object sender,
			GARTARO.CamLoad.CamLoadFirmwareUpdateStateChangedEventArgs args);
		/// <summary>
		/// This is the only event that carries progress-specific args.
		/// </summary>
		event FWUpdateProgressChangedHandler UpdateProgressChanged;
		void raise_UpdateProgressChanged(object sender,
			GARTARO.CamLoad.CamLoadFirmwareUpdateProgressChangedEventArgs args);
		event FWUpdateStateChangedHandler UpdateNewStatusMessage;
		void raise_UpdateNewStatusMessage(object sender,
			GARTARO.CamLoad.CamLoadFirmwareUpdateStateChangedEventArgs args);
		event FWUpdateStateChangedHandler UpdateReconnectRequired;
		void raise_UpdateReconnectRequired(object sender,
			GARTARO.CamLoad.CamLoadFirmwareUpdateStateChangedEventArgs args);
	}
}
