/*
 * Action codes that ICamLoadService.CreateActionLauncher accepts; only 0 and 1 are defined.
 */
namespace GARTARO.CamLoad.Enums
{
	public enum EnumDeviceServiceAction : int
	{
		iX_DEVICE_SERVICE_FP_SHUTTER_ACTION_UPLOAD_PARAMS = 0,
		iX_DEVICE_SERVICE_FP_SHUTTER_ACTION_GET_FILE_SERIAL = 1,
	}
}
