using System.Windows;
using System.Windows.Controls;

namespace TelveLix.GeoViewer.UI
{
  /// <summary>
  /// Interaction logic for RenameLayerDialog.xaml
  /// </summary>
  public partial class RenameLayerDialog : System.Windows.Window
  {
    public string NewName { get; private set; }

    /// <summary>
    /// Starts with the current name selected, so typing replaces it.
    /// </summary>
    public RenameLayerDialog(Window parent, string name, bool isFolder)
    {
      InitializeComponent();

      Owner = parent;
      if (isFolder)
      {
        Title = "Rename Group";
        labelName.Content = "Group name:";
      }
      textBoxName.Text = name;
      textBoxName.SelectAll();
      textBoxName.Focus();
    }

    private void buttonOK_Click(object sender, RoutedEventArgs e)
    {
      NewName = textBoxName.Text;

      DialogResult = true;
    }

    /// <summary>
    /// Keeps OK disabled while the name is empty, so NewName is never empty on a true result.
    /// </summary>
    private void textBoxName_TextChanged(object sender, TextChangedEventArgs e)
    {
      buttonOK.IsEnabled = textBoxName.Text.Length > 0;
    }
  }
}
