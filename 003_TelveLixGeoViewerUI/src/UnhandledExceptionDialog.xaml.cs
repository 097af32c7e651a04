/*
 * Shows an unhandled error. Closing it by the button or the window ends the process with exit code
 * 1.
 */
namespace TelveLix.GeoViewer.UI
{
  using System;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for UnhandledExceptionDialog.xaml
  /// </summary>
  public partial class UnhandledExceptionDialog : Window
  {
    public UnhandledExceptionDialog()
    {
      InitializeComponent();
    }

    private void buttonClose_Click(object sender, RoutedEventArgs e)
    {
      Environment.Exit(1);
    }

    private void Window_Closed(object sender, EventArgs e)
    {
      Environment.Exit(1);
    }

    private void OnCopyButtonClick(object sender, RoutedEventArgs e)
    {
      // Puts the error text on the clipboard as plain text.
      Clipboard.SetData(DataFormats.Text, textBoxError.Text);
    }
  }
}
