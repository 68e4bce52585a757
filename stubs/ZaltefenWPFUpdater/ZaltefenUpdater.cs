// Stand-in for the outside ZaltefenWPFUpdater library. It reads an update file of the form
// <update><version>1.2.3.4</version><url>download address</url></update> from the update URL,
// and offers the download when its version is newer than the app's. The update-statistics address
// is taken but not used.
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using ZaltefenWPFControls;
using ZaltefenWPFObjects;

namespace ZaltefenWPFUpdater
{
    public class ZaltefenUpdater
    {
        public static string SupportContact;

        private readonly string UpdateUrl;
        private readonly Assembly AppAssembly;
        private readonly bool CheckAtStartup;
        private readonly ImageSource Icon;

        public bool AppWillHandleClosing;
        public bool ForceTLS12;
        public Dispatcher UiThreadDispatcher;

        /// <summary>Raised when the user accepts an update, before the download opens.</summary>
        public event RoutedEventHandler InstallingUpdate;

        public ZaltefenUpdater(string updateUrl, Assembly appAssembly, bool checkAtStartup, string statsUrl, ImageSource icon)
        {
            UpdateUrl = updateUrl;
            AppAssembly = appAssembly;
            CheckAtStartup = checkAtStartup;
            Icon = icon;
        }

        /// <summary>Returns true when the user chose to install an update. Throws when the update file cannot be read.</summary>
        public bool CheckForUpdates()
        {
            string downloadUrl;
            Version offered = ReadOfferedVersion(out downloadUrl);
            return offered > AppAssembly.GetName().Version && AskAndInstall(offered, downloadUrl);
        }

        /// <summary>Reads the update file off the UI thread and asks on it; a failure is logged. Without force, only when checking at startup is on.</summary>
        public void CheckForUpdatesAsync(bool force)
        {
            if (!force && !CheckAtStartup)
                return;
            Task.Run(() =>
            {
                try
                {
                    string downloadUrl;
                    Version offered = ReadOfferedVersion(out downloadUrl);
                    if (offered > AppAssembly.GetName().Version)
                        (UiThreadDispatcher ?? Application.Current.Dispatcher).Invoke(() => AskAndInstall(offered, downloadUrl));
                }
                catch (Exception ex)
                {
                    ZaltefenCommonLogger.WriteLine("[UPDATE] Unable to check for updates. Exception: " + ex.Message);
                }
            });
        }

        private Version ReadOfferedVersion(out string downloadUrl)
        {
            if (ForceTLS12)
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            XElement update;
            using (WebClient client = new WebClient())
            {
                update = XElement.Parse(client.DownloadString(UpdateUrl));
            }
            downloadUrl = (string)update.Element("url");
            Version offered = new Version((string)update.Element("version"));
            ZaltefenCommonLogger.WriteLine("[UPDATE] Installed " + AppAssembly.GetName().Version + ", offered " + offered);
            return offered;
        }

        private bool AskAndInstall(Version offered, string downloadUrl)
        {
            MessageWindow ask = new MessageWindow("Version " + offered + " is available. Would you like to install it now?", "Update Available", "Install", "Later");
            ask.Icon = Icon;
            if (ask.ShowDialog() != true)
                return false;

            InstallingUpdate?.Invoke(this, new RoutedEventArgs());
            Process.Start(downloadUrl);
            if (!AppWillHandleClosing)
                Application.Current.Shutdown();
            return true;
        }
    }
}
