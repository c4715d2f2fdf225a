/*
 * Wraps the native CamLoad library behind ICamLoad. Queries and updates go through Call, which
 * runs a delegate against m_Library and turns a NativeCamLoadException into a CamLoadException.
 * The name-based overloads first resolve the model name, and where needed the component name, to
 * indices with separate native calls, then use the index overload. Device and model objects are
 * thin views that keep this instance and call back into it. Native events enter at OnNativeEvent
 * and become typed arguments, which pass through m_EventDelegate to OnCamLoadLibEvent. That method
 * raises CamLoadEvent, then the type's specific event if it has one.
 */
using System.Collections.Generic;
using System.Linq;
using GARTARO.CamLoad.Enums;
using GARTARO.CamLoad.Internal;
using GARTARO.CamLoad.Private;

namespace GARTARO.CamLoad
{
	/************************************************************************/
	/* CamLoad                                                              */
	/* The ICamLoad implementation. It forwards each call to the native
	/* library, receives the library's raw events and fires each ICamLoad
	/* event through its raise_ method. Native errors reach callers as
	/* CamLoadException.                                                    */
	/************************************************************************/
	public class CamLoad : ICamLoad, ICamLoadLibEventHandler
	{
		/// <summary>
		/// Owns the native library. It is created once in the constructor with OnNativeEvent as its
		/// callback and released by Dispose; views reach it through Call and Library.
		/// </summary>
		private CamLoadNative.CamLoadLibrary m_Library;
		/// <summary>
		/// Bound to the explicit ICamLoadLibEventHandler.OnCamLoadLibEvent. OnNativeEvent calls
		/// through it, and the explicit member can only be reached by casting this, as the
		/// constructor does.
		/// </summary>
		private EventDelegate m_EventDelegate;

		static CamLoad()
		{
			// The native library is closed at unload, after everything registered later.
			ModuleSupport.ModuleUninitializer._ModuleUninitializer.AddHandler(new System.EventHandler(UninitializeNative));
		}

		/// <summary>
		/// Opens the native library, which finds its devices by itself.
		/// </summary>
		public CamLoad()
		{
			// The delegate is set before the library is constructed, so an event delivered while
			// the library is being built already has a target instead of a null field.
			m_EventDelegate = new EventDelegate(((ICamLoadLibEventHandler)this).OnCamLoadLibEvent);
			m_Library = new CamLoadNative.CamLoadLibrary(OnNativeEvent);
		}

		/// <summary>
		/// Registered once by the static constructor, so it runs a single time at module unload
		/// however many instances were created.
		/// </summary>
		private static void UninitializeNative(object sender, System.EventArgs args)
		{
			NativeModule.Uninitialize();
		}

		/// <summary>
		/// Releases only the library; event subscribers stay attached, and module-wide
		/// uninitialization happens separately at unload.
		/// </summary>
		public void Dispose()
		{
			m_Library.Dispose();
		}

		internal CamLoadNative.CamLoadLibrary Library
		{
			get { return m_Library; }
		}

		/// <summary>
		/// Runs a native call, turning its errors into CamLoadException.
		/// </summary>
		internal T Call<T>(System.Func<CamLoadNative.CamLoadLibrary, T> call)
		{
			// Only NativeCamLoadException is translated: its message is reused and it becomes
			// InnerException. Any other exception, including one from the delegate's own managed
			// code, passes through unchanged.
			try
			{
				return call(m_Library);
			}
			catch (NativeCamLoadException ex)
			{
				throw new CamLoadException(ex.Message, ex);
			}
		}

		private void Call(System.Action<CamLoadNative.CamLoadLibrary> call)
		{
			// Wraps the action in a function that returns a dummy 0, so void calls share the same
			// error translation as calls that return a value.
			Call(library => { call(library); return 0; });
		}

		#region Log

		/// <summary>
		/// Alias for GetLogMsgFileName and SetLogMsgFileName; EnableDebugLog does the same for the
		/// debug flag.
		/// </summary>
		public string LogFileName
		{
			get { return GetLogMsgFileName(); }
			set { SetLogMsgFileName(value); }
		}

		public bool EnableDebugLog
		{
			get { return GetLogMsgDebugEnabled(); }
			set { SetLogMsgDebugEnabled(value); }
		}

		public void SetLogMsgFileName(string name)
		{
			// The log accessors read and write the library properties directly instead of going
			// through Call, so an exception from them reaches the caller untranslated.
			m_Library.LogFile = name;
		}

		public string GetLogMsgFileName()
		{
			return m_Library.LogFile;
		}

		public void SetLogMsgDebugEnabled(bool enabled)
		{
			m_Library.DebugLog = enabled;
		}

		public bool GetLogMsgDebugEnabled()
		{
			return m_Library.DebugLog;
		}

		#endregion

		#region Devices and models

		public uint ConnectedDevicesCount
		{
			// Counts a freshly fetched id list, so each read asks the library again; two reads can
			// differ if a device connects or disconnects in between.
			get { return (uint)ConnectedDevicesIds.Count; }
		}

		public List<uint> ConnectedDevicesIds
		{
			// ToList copies the ids into a new list, so a caller changing the result does not
			// affect what the library returns next time.
			get { return Call(library => library.DeviceIds()).ToList(); }
		}

		public List<ICamLoadDevice> ConnectedDevices
		{
			// Makes one id query and builds one view per id; each view holds only its id and the
			// facade.
			get { return ConnectedDevicesIds.Select(id => (ICamLoadDevice)new CamLoadDevice(this, id)).ToList(); }
		}

		public ICamLoadDevice GetDevice(uint deviceId)
		{
			// The name is read and discarded. If the library rejects the id, the CamLoadException
			// is thrown here, before any view exists.
			Call(library => library.DeviceInfo(deviceId, "name"));
			return new CamLoadDevice(this, deviceId);
		}

		public void Refresh()
		{
			Call(library => library.Refresh());
		}

		public uint GetModelsCount(uint deviceId)
		{
			return (uint)Call(library => library.ModelCount(deviceId));
		}

		public ICamLoadModel GetModel(uint deviceId, uint modelIndex)
		{
			// Same check as GetDevice: reading the model's name makes an unknown device or index
			// fail before the view is built.
			Call(library => library.ModelInfo(deviceId, modelIndex, "name"));
			return new CamLoadModel(this, deviceId, modelIndex);
		}

		/// <summary>
		/// Name-to-index lookup; whatever error the library raises for an unknown name arrives as
		/// CamLoadException.
		/// </summary>
		private uint ModelIndex(uint devId, string modelName)
		{
			return Call(library => library.ModelIndex(devId, modelName));
		}

		private uint ComponentIndex(uint devId, uint modelIndex, string componentName)
		{
			return Call(library => library.ComponentIndex(devId, modelIndex, componentName));
		}

		public List<string> GetComponentNames(uint devId, uint modelIndex)
		{
			return Call(library => library.ComponentNames(devId, modelIndex)).ToList();
		}

		public List<string> GetComponentNames(uint devId, string modelName)
		{
			// Two native calls: the name is resolved to an index, then the components are listed.
			return GetComponentNames(devId, ModelIndex(devId, modelName));
		}

		public List<string> GetFirmwareVersions(uint devId, uint modelIndex, bool userFriendly)
		{
			// Versions come in component order, and CamLoadFirmwareComponent takes entry i as the
			// version of component i. With userFriendly set, each entry is passed through
			// UserFriendly; otherwise the raw strings are returned.
			return Call(library => library.ComponentVersions(devId, modelIndex))
				.Select(version => userFriendly ? CamLoadNative.CamLoadLibrary.UserFriendly(version) : version).ToList();
		}

		public List<string> GetFirmwareVersions(uint devId, string modelName, bool userFriendly)
		{
			return GetFirmwareVersions(devId, ModelIndex(devId, modelName), userFriendly);
		}

		public List<ICamLoadService> GetServicesForDevice(uint deviceId)
		{
			// GetDevice checks the id first, then each model view queries its services; a device
			// with no models gives an empty list.
			return GetDevice(deviceId).Models.SelectMany(model => model.Services).ToList();
		}

		#endregion

		#region Firmware updates and versions

		public void UpdateFirmware(string filePath, uint devId, uint modelIndex, uint componentIndex)
		{
			Call(library => library.UpdateComponent(filePath, devId, modelIndex, componentIndex));
		}

		public void UpdateFirmware(string filePath, uint devId, string modelName, string componentName)
		{
			// Example: UpdateFirmware(path, 3, "Cam", "Main") calls ModelIndex(3, "Cam"), then
			// ComponentIndex(3, index, "Main"), then UpdateComponent with both indices, which
			// makes three native calls.
			uint modelIndex = ModelIndex(devId, modelName);
			UpdateFirmware(filePath, devId, modelIndex, ComponentIndex(devId, modelIndex, componentName));
		}

		public void UpdateFirmwarePackage(string filePath, uint devId, uint modelIndex)
		{
			// A package targets the whole model, so no component index is involved.
			Call(library => library.UploadPackage(filePath, devId, modelIndex));
		}

		public void UpdateFirmwarePackage(string filePath, uint devId, string modelName)
		{
			UpdateFirmwarePackage(filePath, devId, ModelIndex(devId, modelName));
		}

		/// <summary>
		/// Positive when InputVersionString is newer than the installed version.
		/// </summary>
		public short CompareFWComponentVersion(uint devId, uint modelIndex, uint componentIndex, string InputVersionString)
		{
			// The library's result is narrowed to short.
			return (short)Call(library => library.CompareComponentVersion(devId, modelIndex, componentIndex, InputVersionString));
		}

		public short CompareFWComponentVersion(uint devId, string modelName, string componentName, string InputVersionString)
		{
			uint modelIndex = ModelIndex(devId, modelName);
			// Same two-step name resolution as UpdateFirmware before the index overload runs.
			return CompareFWComponentVersion(devId, modelIndex, ComponentIndex(devId, modelIndex, componentName), InputVersionString);
		}

		public string FormatToUserFriendlyFWComponentVersion(uint devId, uint modelIndex, uint componentIndex, string InputVersionString)
		{
			return Call(library => library.FormatComponentVersion(devId, modelIndex, componentIndex, InputVersionString));
		}

		public string FormatToUserFriendlyFWComponentVersion(uint devId, string modelName, string componentName, string InputVersionString)
		{
			uint modelIndex = ModelIndex(devId, modelName);
			return FormatToUserFriendlyFWComponentVersion(devId, modelIndex, ComponentIndex(devId, modelIndex, componentName), InputVersionString);
		}

		public void UpgradeSerialNumber(uint deviceId, string modelName, string serialNumber)
		{
			// Resolves the model name to an index and delegates to the index overload.
			UpgradeSerialNumber(deviceId, ModelIndex(deviceId, modelName), serialNumber);
		}

		public void UpgradeSerialNumber(uint deviceId, uint modelIndex, string serialNumber)
		{
			Call(library => library.UpgradeSerial(deviceId, modelIndex, serialNumber));
		}

		public bool IsSerialNumberValid(uint deviceId, string modelName, string serialNumber)
		{
			return IsSerialNumberValid(deviceId, ModelIndex(deviceId, modelName), serialNumber);
		}

		public bool IsSerialNumberValid(uint deviceId, uint modelIndex, string serialNumber)
		{
			return Call(library => library.IsSerialValid(deviceId, modelIndex, serialNumber));
		}

		#endregion

		#region Events

		/// <summary>
		/// Called by the native library on its own thread; hands the event on as CamLoadEventArgs.
		/// </summary>
		private void OnNativeEvent(int type, uint deviceId, uint modelIndex, string message, uint progress)
		{
			// Casting an int to the enum never fails, so a value with no named member simply falls
			// through to the default branch.
			EnumCamLoadEventType eventType = (EnumCamLoadEventType)type;
			CamLoadEventArgs args;
			switch (eventType)
			{
				case EnumCamLoadEventType.CAMLOAD_EVENT_DEVICE_CONNECTED:
				case EnumCamLoadEventType.CAMLOAD_EVENT_DEVICE_DISCONNECTED:
					// Connect and disconnect arguments keep only the device id; the model index
					// passed by the library is not carried.
					args = new CamLoadDeviceListChangedEventArgs(eventType, deviceId);
					break;
				case EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_PROGRESS:
					// Only progress events carry the progress value; the message is dropped.
					args = new CamLoadFirmwareUpdateProgressChangedEventArgs(deviceId, modelIndex, progress);
					break;
				case EnumCamLoadEventType.CAMLOAD_EVENT_EMPTY_EVENT:
				case EnumCamLoadEventType.CAMLOAD_EVENT_DEVICE_MODEL_DATA_CHANGED:
					// These two types carry ids only and have no specific event in
					// OnCamLoadLibEvent.
					args = new CamLoadEventArgs(eventType, deviceId, modelIndex);
					break;
				default:
					// Every other type, including values with no named member, gets state-change
					// arguments with the message. The casts in OnCamLoadLibEvent rely on this
					// mapping.
					args = new CamLoadFirmwareUpdateStateChangedEventArgs(eventType, deviceId, modelIndex, message);
					break;
			}
			// Sender is this instance, and subscribers run synchronously before the native
			// callback returns.
			m_EventDelegate(this, args);
		}

		/// <summary>
		/// Every raw event fires CamLoadEvent, then the event of its type.
		/// </summary>
		void ICamLoadLibEventHandler.OnCamLoadLibEvent(object sender, CamLoadEventArgs args)
		{
			// CamLoadEvent is always raised first, so its subscribers see every event, including
			// types that have no specific event.
			raise_CamLoadEvent(sender, args);
			// Each cast must match the argument type chosen in OnNativeEvent. For example, if
			// UPDATE_STARTED were mapped to plain CamLoadEventArgs there, the cast below would
			// throw InvalidCastException.
			switch (args.Type)
			{
				case EnumCamLoadEventType.CAMLOAD_EVENT_DEVICE_CONNECTED:
					raise_DeviceAdded(sender, (CamLoadDeviceListChangedEventArgs)args);
					break;
				case EnumCamLoadEventType.CAMLOAD_EVENT_DEVICE_DISCONNECTED:
					raise_DeviceRemoved(sender, (CamLoadDeviceListChangedEventArgs)args);
					break;
				case EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_PROGRESS:
					raise_UpdateProgressChanged(sender, (CamLoadFirmwareUpdateProgressChangedEventArgs)args);
					break;
				case EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_STARTED:
					raise_UpdateStarted(sender, (CamLoadFirmwareUpdateStateChangedEventArgs)args);
					break;
				case EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_STATUS_UPDATED:
					raise_UpdateNewStatusMessage(sender, (CamLoadFirmwareUpdateStateChangedEventArgs)args);
					break;
				case EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_SUCCESSFUL:
					raise_UpdateSuccess(sender, (CamLoadFirmwareUpdateStateChangedEventArgs)args);
					break;
				case EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_FAILURE:
				// Both failure types raise UpdateFailure; handlers tell them apart through
				// args.Type.
				case EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_START_FAILED:
					raise_UpdateFailure(sender, (CamLoadFirmwareUpdateStateChangedEventArgs)args);
					break;
				case EnumCamLoadEventType.CAMLOAD_EVENT_RECONNECT_NEEDED:
					raise_UpdateReconnectRequired(sender, (CamLoadFirmwareUpdateStateChangedEventArgs)args);
					break;
				case EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_STOPPED:
					raise_UpdateStopped(sender, (CamLoadFirmwareUpdateStateChangedEventArgs)args);
					break;
			}
		}

		public event ICamLoad.CamLoadEventHandler CamLoadEvent;
		public event ICamLoad.DeviceListChangedHandler DeviceAdded;
		public event ICamLoad.DeviceListChangedHandler DeviceRemoved;
		public event ICamLoad.FWUpdateStateChangedHandler UpdateStarted;
		public event ICamLoad.FWUpdateStateChangedHandler UpdateStopped;
		public event ICamLoad.FWUpdateStateChangedHandler UpdateSuccess;
		public event ICamLoad.FWUpdateStateChangedHandler UpdateFailure;
		public event ICamLoad.FWUpdateProgressChangedHandler UpdateProgressChanged;
		public event ICamLoad.FWUpdateStateChangedHandler UpdateNewStatusMessage;
		public event ICamLoad.FWUpdateStateChangedHandler UpdateReconnectRequired;

		public void raise_CamLoadEvent(object sender, CamLoadEventArgs args)
		{
			// The ?. operator reads the field once, so with no subscribers nothing runs. These
			// raise_ methods are public and can fire the events without a native event.
			CamLoadEvent?.Invoke(sender, args);
		}

		public void raise_DeviceAdded(object sender, CamLoadDeviceListChangedEventArgs args)
		{
			DeviceAdded?.Invoke(sender, args);
		}

		public void raise_DeviceRemoved(object sender, CamLoadDeviceListChangedEventArgs args)
		{
			DeviceRemoved?.Invoke(sender, args);
		}

		public void raise_UpdateStarted(object sender, CamLoadFirmwareUpdateStateChangedEventArgs args)
		{
			UpdateStarted?.Invoke(sender, args);
		}

		public void raise_UpdateStopped(object sender, CamLoadFirmwareUpdateStateChangedEventArgs args)
		{
			UpdateStopped?.Invoke(sender, args);
		}

		public void raise_UpdateSuccess(object sender, CamLoadFirmwareUpdateStateChangedEventArgs args)
		{
			UpdateSuccess?.Invoke(sender, args);
		}

		public void raise_UpdateFailure(object sender, CamLoadFirmwareUpdateStateChangedEventArgs args)
		{
			UpdateFailure?.Invoke(sender, args);
		}

		public void raise_UpdateProgressChanged(object sender, CamLoadFirmwareUpdateProgressChangedEventArgs args)
		{
			UpdateProgressChanged?.Invoke(sender, args);
		}

		public void raise_UpdateNewStatusMessage(object sender, CamLoadFirmwareUpdateStateChangedEventArgs args)
		{
			UpdateNewStatusMessage?.Invoke(sender, args);
		}

		public void raise_UpdateReconnectRequired(object sender, CamLoadFirmwareUpdateStateChangedEventArgs args)
		{
			UpdateReconnectRequired?.Invoke(sender, args);
		}

		#endregion
	}
}
