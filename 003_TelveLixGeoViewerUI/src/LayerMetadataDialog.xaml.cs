using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
  /// <summary>
  /// Shows the metadata tree of each layer, one root per layer; the text of the selected block
  /// shows beside the tree.
  /// </summary>
  public partial class LayerMetadataDialog : Window
  {
    public LayerMetadataDialog(Window parent, List<LayerRecord> layers)
    {
      InitializeComponent();

      Owner = parent;
      treeViewMetadata.ItemsSource = layers.Select(layer => layer.Metadata).ToList();
    }
  }
}
