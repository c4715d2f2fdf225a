namespace GARTARO.CamLoad
{
	/************************************************************************/
	/* ServiceActionLauncher
	/* Interface for service action mutable parameter management   and
	/* service action launching.
	/* Consider this object as object created for single use.
	/************************************************************************/
	public interface ServiceActionLauncher
	{
		/// <summary>
		/// A launcher is meant for one use; parameters are added before a single Perform call.
		/// </summary>
		void Perform();
		void AddString(string @string);
		/// <summary>
		/// The builder is filled with the action's output string after Perform.
		/// </summary>
		void AddMutableString(System.Text.StringBuilder outString);
	}
}
