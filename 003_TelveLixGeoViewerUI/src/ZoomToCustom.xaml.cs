using System.Windows;

namespace TelveLix.GeoViewer.UI
{
  /// <summary>
  /// Takes "Northing Easting" in the map's CRS; the caller parses CoordinatesTextBox.
  /// </summary>
  public partial class ZoomToCustom : Window
  {
    public ZoomToCustom()
    {
      InitializeComponent();

      CoordinatesTextBox.Focus();
    }

    private void buttonOK_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }
  }
}
