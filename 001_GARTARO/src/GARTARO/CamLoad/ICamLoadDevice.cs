namespace GARTARO.CamLoad
{
	/************************************************************************/
	/* ICamLoadDevice interface
	/* Provides access to information about device and its child models.    */
	/************************************************************************/
	public interface ICamLoadDevice
	{
		string Name
		{
			get;
		}
		string Manufacturer
		{
			get;
		}
		/// <summary>
		/// Id is the device ID that the ICamLoad methods take as deviceId or devId.
		/// </summary>
		uint Id
		{
			get;
		}
		Enums.EnumCamLoadDeviceType Type
		{
			get;
		}
		uint ModelsCount
		{
			get;
		}
		System.Collections.Generic.List<ICamLoadModel> Models
		{
			get;
		}
		ICamLoad ParentCamLoad
		{
			get;
		}
	}
}
