/*
 * Is the single exception type for CamLoad errors. CamLoad.Call builds it from a
 * NativeCamLoadException kept as InnerException, and the protected constructor lets the
 * Serializable exception be rebuilt during deserialization.
 */
namespace GARTARO.CamLoad
{
	/************************************************************************/
	/* CamLoadException                                                     */
	/* Any error the CamLoad library reports to its callers.                */
	/************************************************************************/
	[System.Serializable]
	public class CamLoadException : System.Exception
	{
		public CamLoadException(string message)
			: base(message)
		{
		}

		public CamLoadException(string message, System.Exception inner)
			: base(message, inner)
		{
		}

		protected CamLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}
}
