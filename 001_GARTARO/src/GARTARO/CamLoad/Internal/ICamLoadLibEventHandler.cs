/*
 * Internal callback taking the sender and CamLoadEventArgs, matching EventDelegate.
 */
namespace GARTARO.CamLoad.Internal
{
	internal interface ICamLoadLibEventHandler
	{
		void OnCamLoadLibEvent(object sender, CamLoadEventArgs args);
	}
}
