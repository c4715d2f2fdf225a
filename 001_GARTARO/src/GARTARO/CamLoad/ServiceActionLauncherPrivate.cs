namespace GARTARO.CamLoad
{
	/************************************************************************/
	/* Class implementing ServiceActionLauncher interface.
	/* Used for performing service action.
	/* Manages memory for ActionParams and Service Call Params.										*/
	/************************************************************************/
	internal unsafe partial class ServiceActionLauncherPrivate : ServiceActionLauncher, System.IDisposable
	{
		private std.ActionParams* m_ActionParams;  // mandatory safe call parameter, used for versatility of service action
		private ServiceCall.TypeSafeParams* m_CallParams; // mandatory safe call parameter, used for service call type
		private System.Action m_MutableParams; // delegate containing functions for setting mutable action parameters
		private ICamLoadService m_Service; // reference to parent service
		private ushort m_ActionID; // service action ID (generic for all service types)

		/************************************************************************/
		/* Internal same implementation of IDisposble:Dispose                   */
		/* Called by Dispose, properly deletes memory.                          */
		/************************************************************************/
		private void DisposeInternal()
		{
			// _cleanup runs before the native blocks are freed, so anything it does can still see
			// m_ActionParams and m_CallParams.
			_cleanup();
			ServiceCall.TypeSafeParams* callParams;
			std.ActionParams* actionParams;
			actionParams = this.m_ActionParams;
			if (actionParams != null)
			{
				// The native contents are destroyed first, then the block itself is deleted;
				// reversing the order would destroy through a freed pointer.
				NativeModule.DestroyActionParams(actionParams);
				NativeModule.Delete(actionParams);
				this.m_ActionParams = null;
			}
			callParams = this.m_CallParams;
			if (callParams != null)
			{
				// The call-params block is destroyed through its std.TypedParams view before its
				// memory is deleted.
				NativeModule.DestroyTypedParams((std.TypedParams*)callParams);
				NativeModule.Delete(callParams);
				this.m_CallParams = null;
			}
			// The pointer fields are reset to null above, so a second call frees nothing again.
			this.m_MutableParams = null;
			return;
		}

		protected virtual void Dispose(bool disposing)
		{
			// Native memory is released only on an explicit Dispose; the finalizer path with
			// disposing false frees nothing.
			if (disposing)
			{
				this.DisposeInternal();
			}
			return;
		}

		/************************************************************************/
		/* IDisposable interface implementation                                 */
		/************************************************************************/
		public void Dispose()
		{
			Dispose(true);
			// SuppressFinalize is called after cleanup, so a throw inside DisposeInternal leaves
			// the object finalizable.
			System.GC.SuppressFinalize(this);
		}
	}
}
