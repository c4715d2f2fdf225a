/*
 * Internal event delegate with the same signature as ICamLoad.CamLoadEventHandler.
 */
namespace GARTARO.CamLoad.Internal
{
	internal delegate void EventDelegate(object sender, CamLoadEventArgs args);
}
