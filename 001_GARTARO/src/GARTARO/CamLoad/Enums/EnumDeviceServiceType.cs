/*
 * Service type codes stored as int; one member, value 0, exists.
 */
namespace GARTARO.CamLoad.Enums
{
	public enum EnumDeviceServiceType : int
	{
		iX_DEVICE_SERVICE_FP_SHUTTER = 0,
	}
}
