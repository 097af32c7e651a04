using System;
using System.IO;
using System.Windows;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
    public partial class About : Window
    {
        /// <summary>
        /// Constructs a new instance of <see cref="About"/>.
        /// </summary>
        public About()
        {
            InitializeComponent();
            string strVersion = HostEnvironment.Version.ToString();
            string strArch = HostEnvironment.ProcessorArchitecture;

            versionLabel.Text = "Version " + strVersion + " " + strArch;

            // Pack URI to the Resources folder of the resource assembly, so the text file is found
            // under whatever name that assembly has.
            string path = String.Format(
                "pack://application:,,,/{0};component/Resources/",
                Application.ResourceAssembly.GetName().Name);

            Stream stream = Application.GetResourceStream(
                new Uri(path + "copyrightText.txt")).Stream;
            StreamReader reader = new StreamReader(stream);
            copyright.Text = reader.ReadToEnd();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
