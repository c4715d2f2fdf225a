/*
 * A WPF user control whose constructor only loads its markup through InitializeComponent and which
 * exposes a public Metroview field that this class never assigns itself.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace GARTARO.FirmwareUpdater
{
    public partial class EmbeddedOSMetroviewCntrl : System.Windows.Controls.UserControl
    {
        #region Fields (1) 

        public Metroview UpdaterForm;

        #endregion Fields 

        #region Constructors (1) 

        public EmbeddedOSMetroviewCntrl()
        {
            InitializeComponent();
        }

        #endregion Constructors 
    }
}
