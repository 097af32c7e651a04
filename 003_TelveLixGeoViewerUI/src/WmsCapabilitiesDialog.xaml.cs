using System.Windows;

namespace TelveLix.GeoViewer.UI
{
  /// <summary>
  /// Shows a WMS server's capabilities document; the caller fills labelServerUrl and
  /// textBoxCapabilities.
  /// </summary>
  public partial class WmsCapabilitiesDialog : Window
  {
    public WmsCapabilitiesDialog()
    {
      InitializeComponent();
    }
  }
}
