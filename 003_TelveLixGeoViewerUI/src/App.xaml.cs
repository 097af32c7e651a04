/*
 * Sets up the application on start-up and reports crashes. OnStartup shows a splash screen, stores
 * the first launch argument in Properties under "CmdLineArg", then lets the base class raise
 * Startup. Arguments come from ClickOnce activation data when present, otherwise from the ordinary
 * command line. The dispatcher exception handler builds a text report of the exception, its inner
 * exception and the HostEnvironment details, and shows it in a modal dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Hosting;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Threading;
using TelveLix.GeoViewer.Library;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Gets the default <seealso cref="SplashScreen"/> object.
        /// </summary>
        public static SplashScreen AppSplashScreen { get; private set; }

        /// <summary>
        /// Raises the <see cref="Application.Startup"/> event.
        /// </summary>
        /// <param name="e">A <see cref="StartupEventArgs"/> that contains the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            AppSplashScreen = new SplashScreen("resources/splash.png");
            // Passing false means the splash screen does not close by itself, so it stays up until
            // it is closed explicitly.
            AppSplashScreen.Show(false);

            // Arguments are stored before base.OnStartup, so Startup handlers can already read
            // them.
            SlurpCmdLineArgs(e);

            base.OnStartup(e);
        }

        private void SlurpCmdLineArgs(StartupEventArgs e)
        {
            ActivationArguments aa = 
                AppDomain.CurrentDomain.SetupInformation.ActivationArguments;

            // When using ClickOnce, arguments are here.
            if (aa != null && 
                aa.ActivationData != null && aa.ActivationData.Length > 0)
            {
                // Only the first activation item is kept; any further items are ignored.
                string strArg0 = 
                    AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData[0];

                try
                {
                    Uri arg0 = new Uri(strArg0);
                    string localArg0 = arg0.LocalPath;
                    Properties["CmdLineArg"] = localArg0;
                }
                catch (Exception)
                {
                    Properties["CmdLineArg"] = strArg0;
                }
            }
            // When debugging in VS, with /rp ...
            else if (e.Args != null && e.Args.Count() > 0)
            {
                // If neither source has arguments, no CmdLineArg entry is set at all.
                Properties["CmdLineArg"] = e.Args[0];
            }
        }

        private void Application_DispatcherUnhandledException(
            object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string details = string.Empty;

            // The assert grants environment access and clipboard and top-level window rights while
            // the report is built; RevertAll in finally removes it even if formatting throws.
            PermissionSet perms = new PermissionSet(PermissionState.None);
            var perm = new EnvironmentPermission(PermissionState.Unrestricted);
            UIPermission UIPerm = new UIPermission(UIPermissionWindow.SafeTopLevelWindows, UIPermissionClipboard.AllClipboard);
            perms.AddPermission(perm);
            perms.AddPermission(UIPerm);
            try
            {
                if (perms != null)
                    perms.Assert();

                details = 
                    string.Format(
                        "Exception Message:{0}{1}{0}{0}Exception Stack Trace:{0}{2}",
                        Environment.NewLine, e.Exception.Message, e.Exception.StackTrace);
                if (e.Exception.InnerException != null)
                {
                    Exception inner = e.Exception.InnerException;
                    details += string.Format("{0}{0}InnerException Message:{0}{1}{0}",
                        Environment.NewLine, inner.Message);
                    details += string.Format("InnerException Stack Trace:{0}{1}",
                        Environment.NewLine, inner.StackTrace);
                }
            }
            catch (Exception)
            {
                details = "Sorry, no error information is available.";
            }
            finally
            {
                CodeAccessPermission.RevertAll();
            }

            // e.Handled stays false, so after the modal dialog closes the exception is not treated
            // as handled.
            UnhandledExceptionDialog ueDialog = new UnhandledExceptionDialog();
            ueDialog.textBoxError.Text = 
                details + Environment.NewLine + Environment.NewLine +
                "============================================================================" + Environment.NewLine +
                "SYSTEM INFORMATION" + Environment.NewLine + Environment.NewLine +
                HostEnvironment.Instance.ToString();
            ueDialog.ShowDialog();
        }
    }
}
