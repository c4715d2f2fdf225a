/*
 * Loads the XAML view and exposes its inner list box as List.
 */
using System.Windows.Controls;

namespace GARTARO.FirmwareUpdater.Components__WPF_
{
  public partial class ConnectedDevicesList
  {
    public ConnectedDevicesList()
    {
      this.InitializeComponent();
    }

    public ListBox List
    {
      get { return listBox1; }
    }
  }
}
