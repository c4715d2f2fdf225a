/*
 * Exposes devices, models, firmware components and services as lightweight views over the CamLoad
 * facade. A device builds model views for indices 0 to count−1, and a model builds component views
 * the same way. A model also builds service views from the library's name and type pairs. Native
 * reads go through CamLoad.Call, so failures surface as CamLoadException. Parent properties
 * rebuild views through the facade rather than keep back references. Views are keyed by index, so
 * a view keeps its index even if the device's list later changes.
 */
using System.Collections.Generic;
using System.Linq;
using GARTARO.CamLoad.Enums;

namespace GARTARO.CamLoad.Private
{
	/************************************************************************/
	/* The device, model, component and service views. Each holds only its
	/* ids and reads the native library on every access, so it always shows
	/* the device's current state.                                          */
	/************************************************************************/
	internal class CamLoadDevice : ICamLoadDevice
	{
		/// <summary>
		/// The facade that every read goes through and that parent views are rebuilt from.
		/// </summary>
		private readonly CamLoad m_CamLoad;
		private readonly uint m_Id;

		public CamLoadDevice(CamLoad camLoad, uint id)
		{
			m_CamLoad = camLoad;
			m_Id = id;
		}

		/// <summary>
		/// Each property passes a different attribute key; a failed read arrives as
		/// CamLoadException.
		/// </summary>
		private string Info(string attribute)
		{
			return m_CamLoad.Call(library => library.DeviceInfo(m_Id, attribute));
		}

		public string Name { get { return Info("name"); } }
		public string Manufacturer { get { return Info("manufacturer"); } }
		public uint Id { get { return m_Id; } }
		/// <summary>
		/// Enum.Parse is case-sensitive and accepts only a member name or number. Any other text,
		/// including empty, throws ArgumentException rather than CamLoadException.
		/// </summary>
		public EnumCamLoadDeviceType Type { get { return (EnumCamLoadDeviceType)System.Enum.Parse(typeof(EnumCamLoadDeviceType), Info("type")); } }
		public uint ModelsCount { get { return m_CamLoad.GetModelsCount(m_Id); } }
		public List<ICamLoadModel> Models
		{
			// Example: ModelsCount 2 gives views for indices 0 and 1; a count of 0 gives an empty
			// list.
			get { return Enumerable.Range(0, (int)ModelsCount).Select(i => (ICamLoadModel)new CamLoadModel(m_CamLoad, m_Id, (uint)i)).ToList(); }
		}
		public ICamLoad ParentCamLoad { get { return m_CamLoad; } }
	}

	internal class CamLoadModel : ICamLoadModel
	{
		private readonly CamLoad m_CamLoad;
		private readonly uint m_DeviceId;
		private readonly uint m_Index;

		public CamLoadModel(CamLoad camLoad, uint deviceId, uint index)
		{
			m_CamLoad = camLoad;
			m_DeviceId = deviceId;
			m_Index = index;
		}

		private string Info(string attribute)
		{
			return m_CamLoad.Call(library => library.ModelInfo(m_DeviceId, m_Index, attribute));
		}

		private bool Flag(string attribute)
		{
			// Case-insensitive match: "True" or "TRUE" gives true, while "1", "yes" or an empty
			// string gives false.
			return string.Equals(Info(attribute), "true", System.StringComparison.OrdinalIgnoreCase);
		}

		public string Name { get { return Info("name"); } }
		/// <summary>
		/// Fetches the full name list just to count it.
		/// </summary>
		public uint FirmwareComponentsCount { get { return (uint)m_CamLoad.GetComponentNames(m_DeviceId, m_Index).Count; } }
		public List<ICamLoadFirmwareComponent> FirmwareComponents
		{
			get
			{
				return Enumerable.Range(0, (int)FirmwareComponentsCount)
					.Select(i => (ICamLoadFirmwareComponent)new CamLoadFirmwareComponent(m_CamLoad, m_DeviceId, m_Index, (uint)i)).ToList();
			}
		}
		public ICamLoad ParentCamLoad { get { return m_CamLoad; } }
		public ICamLoadDevice ParentDevice { get { return m_CamLoad.GetDevice(m_DeviceId); } }
		public EnumCamLoadDeviceType Type { get { return (EnumCamLoadDeviceType)System.Enum.Parse(typeof(EnumCamLoadDeviceType), Info("type")); } }
		/// <summary>
		/// Non-numeric or empty text gives 0 instead of an exception.
		/// </summary>
		public uint ModelId { get { uint id; return uint.TryParse(Info("modelId"), out id) ? id : 0; } }
		public string SerialNumber { get { return Info("serial"); } }
		public uint Index { get { return m_Index; } }
		public bool IsDeviceProgrammingSupported { get { return Flag("programming"); } }
		public string FirmwarePackageVersion { get { return Info("packageVersion"); } }
		public bool SupportsPackageUpload { get { return Flag("packageSupport"); } }
		public bool DisconnectsAfterPackageUpload { get { return Flag("disconnectsAfterPackage"); } }
		public string HardwareRevision { get { return Info("hardwareRevision"); } }
		public bool IsSerialUpgradeRequired { get { return Flag("serialUpgradeRequired"); } }
		public List<ICamLoadService> Services
		{
			get
			{
				// Each pair's key becomes the service name and its value is parsed as
				// EnumDeviceServiceType, which throws ArgumentException on an unknown name.
				return m_CamLoad.Call(library => library.Services(m_DeviceId, m_Index))
					.Select(s => (ICamLoadService)new CamLoadService(m_CamLoad, m_DeviceId, s.Key,
						(EnumDeviceServiceType)System.Enum.Parse(typeof(EnumDeviceServiceType), s.Value))).ToList();
			}
		}
	}

	internal class CamLoadFirmwareComponent : ICamLoadFirmwareComponent
	{
		private readonly CamLoad m_CamLoad;
		private readonly uint m_DeviceId;
		private readonly uint m_ModelIndex;
		private readonly uint m_Index;

		public CamLoadFirmwareComponent(CamLoad camLoad, uint deviceId, uint modelIndex, uint index)
		{
			m_CamLoad = camLoad;
			m_DeviceId = deviceId;
			m_ModelIndex = modelIndex;
			m_Index = index;
		}

		private string Pick(List<string> values)
		{
			// Example: with 3 names, index 3 throws CamLoadException rather than an index error
			// from the list.
			if (m_Index >= values.Count)
			{
				throw new CamLoadException("Unknown component index " + m_Index);
			}
			return values[(int)m_Index];
		}

		public string Name { get { return Pick(m_CamLoad.GetComponentNames(m_DeviceId, m_ModelIndex)); } }
		/// <summary>
		/// Not the component's own count: it is read from the parent model.
		/// </summary>
		public uint FirmwareComponentsCount { get { return ParentModel.FirmwareComponentsCount; } }
		public string Version { get { return Pick(m_CamLoad.GetFirmwareVersions(m_DeviceId, m_ModelIndex, false)); } }
		public string VersionUserFriendly { get { return Pick(m_CamLoad.GetFirmwareVersions(m_DeviceId, m_ModelIndex, true)); } }
		public ICamLoad ParentCamLoad { get { return m_CamLoad; } }
		public ICamLoadDevice ParentDevice { get { return m_CamLoad.GetDevice(m_DeviceId); } }
		/// <summary>
		/// GetModel reads the model name first, so a model that no longer exists fails here.
		/// </summary>
		public ICamLoadModel ParentModel { get { return m_CamLoad.GetModel(m_DeviceId, m_ModelIndex); } }

		public void Update(string fileName)
		{
			m_CamLoad.UpdateFirmware(fileName, m_DeviceId, m_ModelIndex, m_Index);
		}

		public int Compare(string version)
		{
			// The short comparison result widens to int.
			return m_CamLoad.CompareFWComponentVersion(m_DeviceId, m_ModelIndex, m_Index, version);
		}

		public string FormatVersionToUserFriendlyString(string inputVersion)
		{
			return m_CamLoad.FormatToUserFriendlyFWComponentVersion(m_DeviceId, m_ModelIndex, m_Index, inputVersion);
		}
	}

	internal class CamLoadService : ICamLoadService
	{
		private readonly CamLoad m_CamLoad;

		public CamLoadService(CamLoad camLoad, uint deviceId, string name, EnumDeviceServiceType type)
		{
			m_CamLoad = camLoad;
			// Unlike the other views, name, type and device id are fixed at construction and not
			// re-read.
			DeviceId = deviceId;
			Name = name;
			Type = type;
		}

		public string Name { get; private set; }
		public EnumDeviceServiceType Type { get; private set; }
		public uint DeviceId { get; private set; }

		public ServiceActionLauncher CreateActionLauncher(EnumDeviceServiceAction action)
		{
			// The action is narrowed to ushort, and the library instance is handed over so the
			// launcher can run the action itself.
			return new ServiceActionLauncherPrivate(this, (ushort)action, m_CamLoad.Library);
		}
	}
}
