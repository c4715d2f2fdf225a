namespace GARTARO.CamLoad
{
	/************************************************************************/
	/* ICamLoadService Interface
	*
	* Provides access to predefined set of device/model services.
	* Can be used for performing device or model specific actions beyond common device functionality.
	* Support for these actions is defined per model.                      */
	/************************************************************************/
	public interface ICamLoadService
	{
		string Name { get; }
		Enums.EnumDeviceServiceType Type { get; }
		/// <summary>
		/// The ID of the device that owns this service, usable with the ICamLoad device methods.
		/// </summary>
		uint DeviceId { get; }
		/// <summary>
		/// Creates a single-use launcher for one of this service's actions.
		/// </summary>
		ServiceActionLauncher CreateActionLauncher(Enums.EnumDeviceServiceAction action);
	}
}
