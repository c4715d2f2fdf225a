namespace GARTARO.CamLoad.Private
{
	/************************************************************************/
	/* ToStringAction manages memory for string builder and native string.
	 * Do copies the native string into the managed string builder.        */
	/************************************************************************/
	internal unsafe class ToStringAction
	{
		private System.Text.StringBuilder _managedString;
		private std.WideString* _nativeString;

		public ToStringAction(System.Text.StringBuilder mStr, std.WideString* nStr)
		{
			_nativeString = nStr;
			_managedString = mStr;
		}

		public void Do()
		{
			// The builder is cleared before the append, so repeated Do calls replace its text
			// instead of adding to it.
			_managedString.Remove(0, _managedString.Length);
			_managedString.Append(GARTARO.CamLoad.Internal.Helpers.ToString(_nativeString));
		}
	}
}
