/*
 * A dialog, owned by the main window, shows the text of HostEnvironment.Instance. It closes
 * through its close button and can copy that text to the clipboard as plain text.
 */
using TelveLix.GeoViewer.Library;
using System.Windows;
using System.Windows.Controls;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Interaction logic for SystemInfoDialog.xaml
    /// </summary>
    public partial class SystemInfoDialog : Window
    {
        public SystemInfoDialog(Window main)
        {
            InitializeComponent();
            this.Owner = main;

            this.DataContext = this;
 
            text.Text = HostEnvironment.Instance.ToString();
            buttonClose.Click += new RoutedEventHandler(OnButtonClose);
        }

        private void OnButtonClose(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and reports true to the
            // caller.
            this.DialogResult = true;
        }

        private void OnCopyButtonClick(object sender, RoutedEventArgs e)
        {
            Clipboard.SetData(
              DataFormats.Text,
              text.Text);
        }
    }
}
