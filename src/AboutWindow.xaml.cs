/*
 * Shows the about dialog: on load it fills in the version text and shows an embedded
 * acknowledgements page in a web browser control. Once that page has loaded, web and mail links
 * are handed to the system's default handler. Buttons check for updates or open the log folder and
 * log file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace AirParrot3
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void AboutWindow_Closed(object sender, EventArgs e)
        {
        }

        private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SetVersionNumber();
            InitializeAcknowledgements();
        }

        /// <summary>
        /// Once the page has loaded, its web links open in the default browser instead of inside
        /// the window.
        /// </summary>
        private void AcknowledgementsWebBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Removing before adding keeps one subscription even if LoadCompleted fires more than
            // once. The handler is attached only after the first load, so the initial stream
            // navigation is not intercepted.
            AcknowledgementsWebBrowser.Navigating -= AcknowledgementsWebBrowser_Navigating;
            AcknowledgementsWebBrowser.Navigating += AcknowledgementsWebBrowser_Navigating;
        }

        private void AcknowledgementsWebBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Only absolute http, https and mailto URIs are redirected. Any other navigation
            // proceeds inside the control.
            if (e.Uri != null && e.Uri.IsAbsoluteUri && (e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps || e.Uri.Scheme == Uri.UriSchemeMailto))
            {
                e.Cancel = true;
                // Process.Start with a URI string opens it with the shell's default handler, such
                // as the default browser or mail client.
                System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
            }
        }

        private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            CheckForUpdates();
        }

        private void LocateLogFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenLogFileAndFolder();
        }

        private void CheckForUpdates()
        {
            // A message appears only when the check returns false. The true case shows nothing
            // here.
            if (App.CheckForUpdates() == false)
            {
                ZaltefenWPFControls.MessageWindow msgWnd = new ZaltefenWPFControls.MessageWindow("No updates available at this time.");
                // Setting the owner ties the dialog to the about window while it is shown modally.
                msgWnd.Owner = this;
                msgWnd.ShowDialog();
            }
        }

        private void InitializeAcknowledgements()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream("AirParrot3.Resources.Acknowledgments.html");
            AcknowledgementsWebBrowser.NavigateToStream(stream);
        }

        private void OpenLogFileAndFolder()
        {
            try
            {
                // Opens the output folder first and then the log file inside it. Any failure in
                // either call is silently ignored by the empty catch.
                System.Diagnostics.Process.Start(ZaltefenWPFObjects.ZaltefenWindowsEnvironment.GetDefaultOutputFileDirectory(ZaltefenWPFObjects.ZaltefenWindowsRegistry.UseRoamingFolder));
                System.Diagnostics.Process.Start(System.IO.Path.Combine(ZaltefenWPFObjects.ZaltefenWindowsEnvironment.GetDefaultOutputFileDirectory(ZaltefenWPFObjects.ZaltefenWindowsRegistry.UseRoamingFolder), "AirParrot 3.log"));
            }
            catch
            {

            }
        }

        private void SetVersionNumber()
        {
            System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string versionNumber = "";
            versionNumber += " " + fvi.FileMajorPart.ToString() + "." + fvi.FileMinorPart.ToString() + "." + fvi.FileBuildPart.ToString();
            versionNumber += " (" + fvi.FileVersion + ")";
            VersionText.Text = versionNumber;
        }
    }
}
