using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Xml.Schema;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.UI
{
  /// <summary>
  /// Interaction logic for AddBasemapDialog.xaml
  /// </summary>
  public partial class AddBasemapDialog : System.Windows.Window
  {
    public LayerDescription Layer { get; private set; }

    public AddBasemapDialog(LayerDescriptions layers)
    {
      InitializeComponent();

      foreach (LayerDescription item in layers)
      {
        comboBoxBasemap.Items.Add(item);
      }

      // Selecting index 0 fires SelectionChanged, so Layer is set before the user does anything.
      comboBoxBasemap.SelectedIndex = 0;
    }
    private void buttonOK_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }

    private void comboBoxBasemap_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      Layer = (LayerDescription)comboBoxBasemap.SelectedItem;
      textBoxDescription.Text = Layer.Description;
      textBoxCopyright.Text = Layer.Copyright;
    }
  }
}
