/*
 * Dialog view over a JPIPViewModel: it binds to the model, hands it the embedded express server
 * browser and forwards browser selection changes. It closes only when the model reports success;
 * otherwise it shows a message and stays open.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TelveLix.GeoViewer.Types;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
  /// <summary>
  /// Interaction logic for OpenJPIPDialog.xaml
  /// </summary>
  public partial class OpenJPIPDialog : System.Windows.Window
  {
    private JPIPViewModel m_vm;

    public OpenJPIPDialog(JPIPViewModel vm)
    {
      // set this up this first to accept any args that have been passed
      m_vm = vm;

      // Set before InitializeComponent so the XAML bindings resolve against the model from the
      // start.
      DataContext = m_vm;

      InitializeComponent();

      // The browser control exists only after InitializeComponent, so this call must follow it.
      m_vm.InitExpressBrowserControl(expressServerBrowser);

      m_vm.CloseAction = closing;

      if (vm.JpipMRUs.MruStrings.Count > 0)
      {
        vm.Url = vm.JpipMRUs.MruStrings[0];
      }

    }

    private void browserControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      m_vm.UpdateSelected();
    }

    private void closing(bool success)
    {
      if (success)
      {
        DialogResult = true;
      }
      else
      {
        InvalidInput();
      }
    }

    private static void InvalidInput()
    {
      Messenger.Message("Can not proceed", "Please correct invalid input");
    }
  }
}
