using GARTARO.CamLoad.Enums;

namespace GARTARO.CamLoad
{
	/************************************************************************/
	/* ICamLoadModel Interface                                                 */
	/* Represents model of device (ex.: camera back).
	* Provides information and access to firmware components as well
	* custom (device, model) services.                                     */
	/************************************************************************/
	public interface ICamLoadModel
	{
		string Name
		{
			get;
		}
		uint FirmwareComponentsCount
		{
			get;
		}
		System.Collections.Generic.List<ICamLoadFirmwareComponent> FirmwareComponents
		{
			get;
		}
		ICamLoad ParentCamLoad { get; }
		ICamLoadDevice ParentDevice { get; }
		EnumCamLoadDeviceType Type { get; }
		uint ModelId { get; }
		string SerialNumber { get; }
		/// <summary>
		/// Index is the modelIndex accepted by the index-based ICamLoad overloads.
		/// </summary>
		uint Index { get; }
		bool IsDeviceProgrammingSupported { get; }
		string FirmwarePackageVersion { get; }
		bool SupportsPackageUpload { get; }
		bool DisconnectsAfterPackageUpload { get; }
		string HardwareRevision { get; }
		/// <summary>
		/// When true, the serial number has to be upgraded with UpgradeSerialNumber.
		/// </summary>
		bool IsSerialUpgradeRequired { get; }
		System.Collections.Generic.List<ICamLoadService> Services { get; }
	}
}
