/*
 * Entry point that allows only one running instance: it creates a named mutex and starts the WPF
 * application only if this process created it, otherwise it shows a message and exits.
 */
using System;
using System.Windows;
using System.Threading;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Application entry point.
    /// </summary>
    class AppMain
    {
        [STAThread]
        public static void Main()
        {
            bool noPrevProc;

            // Thisis a one-time-only mutex
            using (Mutex m = new Mutex(true,
                "TelveLix.GeoViewer.{F30C7E52-F020-4664-9C87-93918C3538B9}",
                out noPrevProc))
            {
                // The mutex stays open for the whole of app.Run, so a second launch during that
                // time finds it already existing.
                if (noPrevProc)
                {
                    App app = new App();
                    app.InitializeComponent();
                    app.Run();
                }
                else
                {
                    MessageBox.Show(
                        "GeoViewer is already running.",
                         "TelveLix Viewer",
                         MessageBoxButton.OK,
                         MessageBoxImage.Information,
                         MessageBoxResult.OK);
                }
            }
        }
    }
}
