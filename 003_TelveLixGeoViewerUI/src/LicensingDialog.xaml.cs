using System.Windows;
using System.Windows.Controls;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Shows the locking code a license is issued for and stores a license code the user enters.
    /// The code is only written to the license file; the license check reads it at the next start.
    /// </summary>
    public partial class LicensingDialog : Window
    {
        public LicensingDialog(Window parent)
        {
            InitializeComponent();

            Owner = parent;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            textBlockMode.Text = "License status: " + SLMUtils.Instance.Mode;
            textBoxLockingCode.Text = SLMUtils.Instance.GetFormattedLockingCode();
        }

        private void textBoxLicenseCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            buttonSave.IsEnabled = textBoxLicenseCode.Text.Trim().Length > 0;
        }

        /// <summary>
        /// SLMUtils reports success or a write error through its message callback.
        /// </summary>
        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            SLMUtils.Instance.SaveNewLicense(textBoxLicenseCode.Text.Trim());
            DialogResult = true;
        }
    }
}
