/*
 * Asks for a group name, prefilled with the data model's suggested name; OK is enabled only while
 * the text is non-empty, and it copies the text into LayerName before closing with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
  /// <summary>
  /// Interaction logic for AddGroupDialog.xaml
  /// </summary>
  public partial class AddGroupDialog : System.Windows.Window
  {
    public string LayerName { get; set; }

    public AddGroupDialog(DataModel dataModel)
    {
      InitializeComponent();

      textBoxName.Text = dataModel.NewGroupName;
      // Selecting all lets typing replace the suggestion outright.
      textBoxName.SelectAll();
      textBoxName.Focus();
    }
    private void buttonOK_Click(object sender, RoutedEventArgs e)
    {
      LayerName = textBoxName.Text;

      DialogResult = true;
    }

    private void textBoxName_TextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox tb = sender as TextBox;
      if (tb != null)
      {
        buttonOK.IsEnabled = (tb.Text.Length > 0);
      }
    }
  }
}
