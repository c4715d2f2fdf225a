namespace GARTARO.CamLoad.Internal
{
	internal static unsafe class Helpers
	{
		/// <summary>
		/// Copies a native string into a managed one; a null pointer gives an empty string.
		/// </summary>
		public static string ToString(std.WideString* nativeString)
		{
			if (nativeString == null || nativeString->Data == null)
			{
				return string.Empty;
			}
			return new string(nativeString->Data, 0, nativeString->Length);
		}
	}
}
