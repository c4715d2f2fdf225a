using GARTARO.CamLoad.Enums;

namespace GARTARO.CamLoad
{
	/************************************************************************/
	/* CamLoadEventArgs                                                     */
	/* A CamLoad library event: its type and the device and model it concerns.
	/* The other event arguments extend it, so one raw event carries them all. */
	/************************************************************************/
	public class CamLoadEventArgs : System.EventArgs
	{
		public CamLoadEventArgs(EnumCamLoadEventType type, uint deviceId, uint modelIndex)
		{
			Type = type;
			DeviceID = deviceId;
			ModelIndex = modelIndex;
		}

		public EnumCamLoadEventType Type { get; private set; }
		public uint DeviceID { get; private set; }
		public uint ModelIndex { get; private set; }
	}

	/************************************************************************/
	/* A device was connected (DeviceAdded) or disconnected (DeviceRemoved). */
	/************************************************************************/
	public class CamLoadDeviceListChangedEventArgs : CamLoadEventArgs
	{
		public CamLoadDeviceListChangedEventArgs(EnumCamLoadEventType type, uint deviceId)
			: base(type, deviceId, 0)
		{
		}
	}

	/************************************************************************/
	/* A firmware update of a model changed state; Message tells how.       */
	/************************************************************************/
	public class CamLoadFirmwareUpdateStateChangedEventArgs : CamLoadEventArgs
	{
		public CamLoadFirmwareUpdateStateChangedEventArgs(EnumCamLoadEventType type, uint deviceId, uint modelIndex, string message)
			: base(type, deviceId, modelIndex)
		{
			Message = message;
		}

		public string Message { get; private set; }
	}

	/************************************************************************/
	/* Progress of a model's firmware update, in percent.                   */
	/************************************************************************/
	public class CamLoadFirmwareUpdateProgressChangedEventArgs : CamLoadEventArgs
	{
		public CamLoadFirmwareUpdateProgressChangedEventArgs(uint deviceId, uint modelIndex, uint progress)
			: base(EnumCamLoadEventType.CAMLOAD_EVENT_UPDATE_PROGRESS, deviceId, modelIndex)
		{
			Progress = progress;
		}

		public uint Progress { get; private set; }
	}
}
