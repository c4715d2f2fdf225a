using System.Windows.Forms;

namespace GARTARO.FirmwareUpdater
{
    /// <summary>
    /// The updater form that EmbeddedOSMetroviewCntrl.UpdaterForm can refer to. Nothing in the
    /// program creates one.
    /// </summary>
    public class Metroview : Form
    {
    }
}
