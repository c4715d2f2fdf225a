/*
 * Describes one firmware component of a device model: its name, its version in raw and
 * user-friendly form, and links to its parent CamLoad, device and model. It also declares methods
 * to update the component from a file, compare a version string and format one.
 */
namespace GARTARO.CamLoad
{
	/************************************************************************/
	/* ICamLoadFirmwareComponent Interface                                   */
	/* Represents single firmware component as part of device model. Device
	* can provide multiple firmware components via Model interface.			*/
	/************************************************************************/
	public interface ICamLoadFirmwareComponent
	{
		/************************************************************************/
		/* Properties                                                              */
		/************************************************************************/
		string Name
		{
			get;
		}
		uint FirmwareComponentsCount
		{
			get;
		}
		string Version
		{
			get;
		}
		string VersionUserFriendly
		{
			get;
		}
		/// <summary>
		/// Through the parents, the device Id and model Index can be reached, which are the keys
		/// that ICamLoad's per-component calls expect.
		/// </summary>
		ICamLoad ParentCamLoad { get; }
		ICamLoadDevice ParentDevice { get; }
		ICamLoadModel ParentModel { get; }

		/************************************************************************/
		/* Methods                                                              */
		/************************************************************************/
		void Update(string fileName);
		/// <summary>
		/// Returns int, unlike the short returned by ICamLoad.CompareFWComponentVersion.
		/// </summary>
		int Compare(string version);
		string FormatVersionToUserFriendlyString(string inputVersion);
	}
}
