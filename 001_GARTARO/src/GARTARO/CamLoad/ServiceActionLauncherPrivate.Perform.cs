using GARTARO.CamLoad.Private;

namespace GARTARO.CamLoad
{
	/************************************************************************/
	/* ServiceActionLauncherPrivate: parameters and launching.              */
	/* Input strings and output slots go into m_ActionParams in the order they
	/* are added; each output is copied into its builder after Perform.     */
	/************************************************************************/
	internal unsafe partial class ServiceActionLauncherPrivate
	{
		private CamLoadNative.CamLoadLibrary m_Library; // native library that runs the action

		internal ServiceActionLauncherPrivate(ICamLoadService service, ushort actionId, CamLoadNative.CamLoadLibrary library)
		{
			m_Service = service;
			m_ActionID = actionId;
			m_Library = library;
			m_ActionParams = NativeModule.CreateActionParams();
			m_CallParams = NativeModule.CreateTypeSafeParams(service.DeviceId, (int)service.Type, actionId);
		}

		public void AddString(string @string)
		{
			NativeModule.AddActionParam(m_ActionParams, @string);
		}

		public void AddMutableString(System.Text.StringBuilder outString)
		{
			m_MutableParams += new ToStringAction(outString, NativeModule.AddActionParam(m_ActionParams, outString.ToString())).Do;
		}

		public void Perform()
		{
			if (!m_Library.PerformServiceAction(m_CallParams, m_ActionParams))
			{
				throw new CamLoadException(GARTARO.CamLoad.Internal.Helpers.ToString(m_CallParams->Params.Error));
			}
			m_MutableParams?.Invoke();
		}

		/************************************************************************/
		/* Drops the references to the service and the library before the native
		/* blocks are freed.                                                    */
		/************************************************************************/
		private void _cleanup()
		{
			m_Service = null;
			m_Library = null;
		}
	}
}
