/*
 * Hosts the main menu window and drives the program from start to quit. MainWindow_Loaded runs
 * once in a fixed order: it stops a second copy, creates the native engine and pushes the saved
 * settings into it, measures the screens, passes the licence gate, then builds the source list and
 * subscribes to engine events before discovery starts. Engine callbacks are queued through
 * Dispatcher.BeginInvoke, so the Sources and Destinations collections bound to the list boxes
 * change on the UI thread. SelectSource keeps the static SelectedSource, the saved setting and the
 * engine's source in step. Connection events feed back into the selected row's IsConnected, the
 * capture-area overlay and the mirroring reminder timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AirParrotNative;
using Zaltefen;
using ZaltefenWPFControls;
using ZaltefenWPFObjects;
using WinForms = System.Windows.Forms;

namespace AirParrot3
{
    /// <summary>
    /// The main menu: it starts the program (licence and trial gate, ad, updates, audio driver, tray
    /// mode), lists the sources and receivers, and opens every other window.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Log tag for every line written here, including lines from the nested licence callback.
        /// </summary>
        private static string TAG = "MainWindow";

        #region Shared state
        /// <summary>
        /// Set in MainWindow_Loaded once the single-copy check passes. The static key-value helpers
        /// reach the engine through it, so they must not be called before the window has loaded.
        /// </summary>
        internal static MainWindow MainWindowInstance;
        /// <summary>
        /// Working area of the primary screen, which excludes the taskbar. It is handed to each
        /// submenu to cap its height.
        /// </summary>
        internal static System.Drawing.Rectangle PrimaryScreenWorkingArea;
        /// <summary>
        /// The four Max fields are the outer edges of all screens together. Top and Left hold the
        /// smallest edges; Bottom and Right hold the largest.
        /// </summary>
        internal static double MaxScreenTop;
        internal static double MaxScreenBottom;
        internal static double MaxScreenLeft;
        internal static double MaxScreenRight;

        /// <summary>
        /// Created in MainWindow_Loaded; every engine call below assumes it exists.
        /// </summary>
        internal AirParrotNative.AirParrotNative AirParrotNativeInstance;
        /// <summary>
        /// Set on the UI thread by CheckAudioDriver's callback, just before an open Preferences
        /// window is told to refresh its audio driver button.
        /// </summary>
        internal bool AudioDriverNeedsUpdated = false;
        internal List<FileInfo> RecentFiles;
        /// <summary>
        /// Asked of the engine on every read, not cached.
        /// </summary>
        internal string QuickConnectCode { get { return AirParrotNativeInstance.GetQuickConnectCode(); } }
        #endregion

        #region Private members
        /// <summary>
        /// Rebuilt by LoadDesktops. LoadSources makes one display row per entry, and each entry's
        /// Index is its position in Screen.AllScreens.
        /// </summary>
        private List<RCDesktop> Desktops = new List<RCDesktop>();
        /// <summary>
        /// Bound as list box item sources in the constructor, so every Add, Remove or Clear shows
        /// in the menu at once.
        /// </summary>
        private ObservableCollection<AirParrotSourceListItem> Sources = new ObservableCollection<AirParrotSourceListItem>();
        private ObservableCollection<AirParrotDestinationListItem> Destinations = new ObservableCollection<AirParrotDestinationListItem>();
        /// <summary>
        /// Area chosen with Select Area, or null when the whole source is mirrored. It is kept in
        /// step with the engine's capture area.
        /// </summary>
        private Rect? CaptureArea = null;
        /// <summary>
        /// Red frame drawn over the capture area. UpdateCaptureAreaOverlay creates, moves and
        /// closes it.
        /// </summary>
        private DisplayOverlayItem CaptureAreaOverlay = null;
        /// <summary>
        /// Non-null while a submenu is open; the submenu's Closed handler clears it.
        /// </summary>
        private SubMenuWindow OpenSubMenuWindow = null;
        /// <summary>
        /// Set only while the modal Preferences dialog is open, so the driver check and remote
        /// pairing can refresh it.
        /// </summary>
        private PreferencesWindow OpenPreferencesWindow = null;
        /// <summary>
        /// Its interval is set from the settings each time it is started.
        /// </summary>
        private DispatcherTimer MirroringReminderTimer = new DispatcherTimer();
        /// <summary>
        /// Created only in tray mode; Quit disposes it.
        /// </summary>
        private WinForms.NotifyIcon TrayIcon = null;
        /// <summary>
        /// Once set, MainWindow_Closing lets a close go through and any further Quit call returns
        /// at once.
        /// </summary>
        private bool Quitting = false;
        #endregion

        /// <summary>
        /// Only binds the lists and the timer handler here. No engine exists yet, so everything
        /// that needs it waits for MainWindow_Loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            SourcesListBox.ItemsSource = Sources;
            DestinationsListBox.ItemsSource = Destinations;
            // Static filter for the Media submenu's file dialog: the media types come first, with
            // All Files as the second choice.
            SubMenuWindow.MediaFileFilter = "Media Files|*.mp4;*.m4v;*.mov;*.avi;*.mkv;*.mp3;*.m4a;*.wav|All Files|*.*";
            MirroringReminderTimer.Tick += MirroringReminderTimer_Tick;
        }

        #region Start and close
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Another copy of the program is running.
            if (!App.AllowToOpen)
            {
                // Quitting is set first, so MainWindow_Closing neither cancels this close nor
                // calls Quit on an engine that was never created.
                Quitting = true;
                Close();
                Application.Current.Shutdown();
                return;
            }

            // Logging, the engine and the saved settings.
            MainWindowInstance = this;
            AirParrotCommonLogger.AttachCommonLoggingInstance();
            AirParrotNativeInstance = new AirParrotNative.AirParrotNative();
            // The licence class must share this engine before CheckLicense runs, because the
            // licensed path calls into the engine.
            AirParrotLicense.AirParrotNativeInstance = AirParrotNativeInstance;
            AirParrotSettings.LogSettings();
            AirParrotRegistrySettings.LogSettings();
            // Settings reach the engine before any source is set on it.
            ApplySettingsToEngine();

            // The screens, before any window is placed on them.
            LoadDesktops();
            // A screen change rebuilds both the desktops and the source rows. The handler queues
            // that work to the UI thread, because SystemEvents can raise the event on another
            // thread.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            // AboutWindow's web browser renders as IE11.
            if (AirParrotRegistrySettings.WebViewBrowserVersion != ZaltefenWebBrowserUtility.WebViewBrowserVersions.IE11)
            {
                // Written only when the stored value differs.
                AirParrotRegistrySettings.StoreWebViewBrowserVersion(ZaltefenWebBrowserUtility.WebViewBrowserVersions.IE11);
            }

            // Licence and trial gate.
            if (!CheckLicense())
            {
                // On an expired trial Quit has already started shutdown, so nothing else is set
                // up.
                return;
            }

            // Updates.
            if (!AirParrotRegistrySettings.DisableAutoUpdates)
            {
                // Not awaited; startup carries on while the check runs.
                App.CheckForUpdatesAsync(Dispatcher, false);
            }

            // Audio driver.
            SetupAudioDriverCheck();

            // Tray mode.
            SetupSystemTrayMode();

            // The menu: sources, receivers and AirParrot Remote.
            AutoReconnectMenuItem.IsChecked = AirParrotSettings.AutoReconnect;
            ShowMouseCursorMenuItem.IsChecked = AirParrotSettings.ShowMouseCursor;
            // Sources are loaded before discovery starts, so a receiver auto-reconnected in
            // Engine_ServiceFound already has a selected source on the engine.
            LoadSources();
            // Each engine event is queued to the UI thread, so the handlers can change the bound
            // collections.
            AirParrotNativeInstance.ServiceFound += service => Dispatcher.BeginInvoke(new Action(() => Engine_ServiceFound(service)));
            AirParrotNativeInstance.ServiceLost += service => Dispatcher.BeginInvoke(new Action(() => Engine_ServiceLost(service)));
            AirParrotNativeInstance.DeviceConnected += service => Dispatcher.BeginInvoke(new Action(() => Engine_DeviceConnected(service)));
            AirParrotNativeInstance.DeviceDisconnected += service => Dispatcher.BeginInvoke(new Action(() => Engine_DeviceDisconnected(service)));
            AirParrotNativeInstance.RemotePairingRequested += (name, id) => Dispatcher.BeginInvoke(new Action(() => new RemotePairingWindow(name, id).Show()));
            // Discovery starts only after all subscriptions exist, so no early ServiceFound is
            // missed.
            AirParrotNativeInstance.StartDiscovery();
        }

        /// <summary>
        /// Returns false when the program shuts down because the trial has expired. Trial users
        /// are shown the ad. After the licence server refused a key, the machine's
        /// mass-deployment key is not tried again, so the user lands in the trial window.
        /// </summary>
        private bool CheckLicense(bool useMassDeploymentKey = true)
        {
            // Stays non-null only when the mass-deployment key is the one that validated, so it
            // can then be saved as the stored key.
            string massDeploymentKey = null;
            string key = AirParrotRegistrySettings.LicenseKey;
            // A stored key always wins. The mass-deployment key is read only when no key is stored
            // and the caller allows it.
            if (String.IsNullOrEmpty(key) && useMassDeploymentKey)
            {
                massDeploymentKey = AirParrotRegistrySettings.GetMassDeploymentLicenseKey();
                key = massDeploymentKey;
            }

            // Any result other than true counts as invalid.
            if (AirParrotLicense.CheckLicenseIsValid(AirParrotLicense.FormatLicense(key)) != true)
            {
                // Cleared so that the mass-deployment key cannot overwrite a key entered in the
                // trial window.
                massDeploymentKey = null;
                TrialWindow trialWindow = new TrialWindow();
                trialWindow.ShowDialog();

                // The key is read again from the registry settings after the modal trial window
                // closes. A key entered in that window counts only if it was stored there.
                key = AirParrotRegistrySettings.LicenseKey;
                if (AirParrotLicense.CheckLicenseIsValid(AirParrotLicense.FormatLicense(key)) != true)
                {
                    if (AirParrotLicense.IsTrialExpired)
                    {
                        CLRLogger.I(TAG, "[UX] Trial expired, quitting");
                        Quit();
                        return false;
                    }
                    CLRLogger.I(TAG, "[UX] Running as a trial");
                    ShowAd();
                    // Trial users get true so startup goes on, but they skip the licensed steps
                    // below: SetPRD, saving the key and both server checks.
                    return true;
                }
            }

            CLRLogger.I(TAG, "[UX] Licensed");
            AirParrotNativeInstance.SetPRD(true);
            if (massDeploymentKey != null)
            {
                // A working mass-deployment key becomes the stored key, so later starts take the
                // stored-key branch.
                AirParrotRegistrySettings.LicenseKey = massDeploymentKey;
            }
            AirParrotLicense license = new AirParrotLicense();
            // Each server check gets its own callback, and the results arrive later through
            // LicenseValidationCallback.
            license.PhoneHome(key, new LicenseValidationCallback());
            license.ValidateBL(key, new LicenseValidationCallback());
            return true;
        }

        /// <summary>Hears the licence server's answers.</summary>
        private class LicenseValidationCallback : ISQLicenseValidationCallback
        {
            public void PhoneHomeCompleted(bool success, string message)
            {
                CLRLogger.I(TAG, "Phone home: " + success + " " + message);
                // Only a success is recorded; a failure is just logged.
                if (success)
                {
                    AirParrotRegistrySettings.PhonedHome = true;
                }
            }

            public void ValidateBLCompleted(bool valid, string message)
            {
                CLRLogger.I(TAG, "Licence validation: " + valid + " " + message);
                if (valid)
                {
                    AirParrotRegistrySettings.BLNeedsValidated = true;
                    return;
                }
                // The key is force-expired, and the gate runs again on the UI thread with the
                // mass-deployment key turned off. The trial window therefore opens unless the
                // stored key still validates.
                AirParrotRegistrySettings.ForceExpireLicense();
                MainWindowInstance.Dispatcher.BeginInvoke(new Action(() => MainWindowInstance.CheckLicense(false)));
            }
        }

        /// <summary>The ad, unless its image was set not to show again.</summary>
        private void ShowAd()
        {
            // Fetched with the backup purchase URL each time a trial user starts.
            Ads.Ad ad = new Ads.AdService(App.GetBackupPurchaseURL()).GetAd();
            // An ignored ad is matched by its image URL, so an ad with a new image shows again.
            if (GetKVStoreValue("IgnoredAdImageURL") == ad.ImageURL)
            {
                return;
            }
            AdWindow adWindow = new AdWindow(ad.ImageURL, ad.ImageHeight, ad.ImageWidth, ad.ActionURL, ad.Title);
            adWindow.Closed += (s, e) =>
            {
                if (adWindow.IgnoreAd)
                {
                    // Remembered in the general store, with the value logged.
                    SetValueInKVStore("IgnoredAdImageURL", adWindow.ImageURL, false, true);
                }
            };
            adWindow.Show();
        }

        private void SetupAudioDriverCheck()
        {
            // The cab file and the PowerShell script are both looked for in the Drivers folder
            // under the program's base directory.
            string driversFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drivers");
            ZaltefenVADInstallCheck.ProductName = App.APPNAME;
            ZaltefenVADInstallCheck.DialogWindowOwner = this;
            ZaltefenVADInstallCheck.PathToCabFile = driversFolder;
            ZaltefenVADInstallCheck.PathToPSScript = driversFolder;
            ZaltefenVADInstallCheck.WillInstallAudioDriverEvent += () => CLRLogger.I(TAG, "[UX] Installing the audio driver");
            // A finished install and a cancelled install both rerun the check, so
            // AudioDriverNeedsUpdated matches the driver now present.
            ZaltefenVADInstallCheck.AudioDriverFinishedInstallingEvent += CheckAudioDriver;
            ZaltefenVADInstallCheck.CancelledDriverInstallEvent += CheckAudioDriver;
            CheckAudioDriver();
        }

        private void CheckAudioDriver()
        {
            // The returned value is discarded. The callback is queued to the UI thread before it
            // touches the flag and the Preferences window.
            _ = ZaltefenVADInstallCheck.CheckIfZaltefenVADNeedsUpdate(needsUpdate => Dispatcher.BeginInvoke(new Action(() =>
            {
                AudioDriverNeedsUpdated = needsUpdate;
                OpenPreferencesWindow?.UpdateAudioDriverButton();
            })));
        }

        private void SetupSystemTrayMode()
        {
            // Copied to App once, so MainWindow_Closing and HideMenu read one value for the whole
            // run.
            App.SystemTrayMode = AirParrotRegistrySettings.SystemTrayMode;
            if (!App.SystemTrayMode)
            {
                return;
            }

            TrayIcon = new WinForms.NotifyIcon();
            TrayIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/Icons/AirParrot.ico")).Stream);
            TrayIcon.Text = App.APPNAME;
            // A click toggles the menu: it hides a visible menu, and shows and activates a hidden
            // one.
            TrayIcon.Click += (s, e) =>
            {
                if (IsVisible)
                {
                    HideMenu();
                }
                else
                {
                    Show();
                    Activate();
                }
            };
            TrayIcon.Visible = true;

            // Without OpenMenuAtStartup the menu hides as soon as it loads, leaving only the tray
            // icon.
            if (!AirParrotRegistrySettings.OpenMenuAtStartup)
            {
                HideMenu();
            }
        }

        /// <summary>Disconnects every receiver, saves the settings and shuts down.</summary>
        private void Quit()
        {
            // Session end, updating, the Closing handler and the licence gate can each call Quit;
            // only the first call runs.
            if (Quitting)
            {
                return;
            }
            Quitting = true;
            CLRLogger.I(TAG, "[UX] Quitting");
            // Receivers are disconnected and settings saved before Shutdown. Shutdown then closes
            // this window, which MainWindow_Closing lets through because Quitting is set.
            AirParrotNativeInstance.DisconnectFromAllDevices();
            AirParrotSettings.SaveSettings();
            TrayIcon?.Dispose();
            Application.Current.Shutdown();
        }

        internal static void CloseBecauseOfAppSessionEnding()
        {
            // Does nothing if the window never loaded.
            MainWindowInstance?.Quit();
        }

        internal static void CloseBecauseOfUpdating()
        {
            // Does nothing if the window never loaded.
            MainWindowInstance?.Quit();
        }

        /// <summary>
        /// In tray mode closing the menu hides it; otherwise it quits, once this close is over
        /// (a window cannot be closed again while it is closing).
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (Quitting)
            {
                return;
            }
            // The close is always cancelled here. Tray mode hides the menu instead; otherwise Quit
            // is queued, and its Shutdown closes the window.
            e.Cancel = true;
            if (App.SystemTrayMode)
            {
                HideMenu();
                return;
            }
            Dispatcher.BeginInvoke(new Action(Quit));
        }

        private void QuitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Quit();
        }
        #endregion

        #region Key-value stores
        /// <summary>sourceStore picks the store that holds the selected source, the same on get and set.</summary>
        internal static string GetKVStoreValue(string key, bool sourceStore = false)
        {
            // Goes through MainWindowInstance, so it needs a loaded window.
            return MainWindowInstance.AirParrotNativeInstance.GetKVStoreValue(key, sourceStore);
        }

        /// <summary>logValue writes the value to the log as well.</summary>
        internal static void SetValueInKVStore(string key, string value, bool sourceStore, bool logValue)
        {
            // Callers pass false when the value is a stored password, so the password is not
            // written to the log.
            if (logValue)
            {
                CLRLogger.V(TAG, "[KV] " + key + " = " + value);
            }
            MainWindowInstance.AirParrotNativeInstance.SetValueInKVStore(key, value, sourceStore);
        }
        #endregion

        #region Screens and sources
        /// <summary>The desktops, the primary working area and the outer edges of all screens.</summary>
        private void LoadDesktops()
        {
            // Index is the position in Screen.AllScreens. SelectAreaButton_Click indexes
            // AllScreens with it again, so both depend on the same screen order.
            Desktops = WinForms.Screen.AllScreens.Select((screen, index) => new RCDesktop
            {
                Name = screen.DeviceName,
                Index = index,
                DesktopRect = new Rect(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height)
            }).ToList();
            PrimaryScreenWorkingArea = WinForms.Screen.PrimaryScreen.WorkingArea;
            // For example, a 1920x1080 primary at 0,0 and a 1280x1024 screen at 1920,0 give Top 0,
            // Bottom 1080, Left 0 and Right 3200.
            MaxScreenTop = Desktops.Min(d => d.DesktopRect.Top);
            MaxScreenBottom = Desktops.Max(d => d.DesktopRect.Bottom);
            MaxScreenLeft = Desktops.Min(d => d.DesktopRect.Left);
            MaxScreenRight = Desktops.Max(d => d.DesktopRect.Right);
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadDesktops();
                LoadSources();
            }));
        }

        /// <summary>One row per display, then Extend Desktop, Applications, Audio Only and Media.</summary>
        private void LoadSources()
        {
            // Clearing drops the selection marks; SelectSource at the end sets them again.
            Sources.Clear();
            foreach (RCDesktop desktop in Desktops)
            {
                Sources.Add(new AirParrotSourceListItem { SourceType = AirParrotSourceListItem.SourceTypes.Display, Name = desktop.Name, DisplayIndex = desktop.Index, DisplayResWidth = desktop.DesktopRect.Width, DisplayResHeight = desktop.DesktopRect.Height });
            }
            // Extend Desktop takes the first desktop's size, so Desktops must hold at least one
            // screen.
            Sources.Add(new AirParrotSourceListItem { SourceType = AirParrotSourceListItem.SourceTypes.ExtendedDesktop, Name = "Extend Desktop", DisplayResWidth = Desktops[0].DesktopRect.Width, DisplayResHeight = Desktops[0].DesktopRect.Height });
            Sources.Add(new AirParrotSourceListItem { SourceType = AirParrotSourceListItem.SourceTypes.App, Name = "Applications", HasSubMenu = true });
            Sources.Add(new AirParrotSourceListItem { SourceType = AirParrotSourceListItem.SourceTypes.AudioOnly, Name = "Audio Only" });
            Sources.Add(new AirParrotSourceListItem { SourceType = AirParrotSourceListItem.SourceTypes.Media, Name = "Media", HasSubMenu = true });

            // The saved source is selected again; without one, the first display.
            SelectSource(AirParrotSourceListItem.SelectedSource ?? AirParrotSettings.SelectedSource ?? Sources[0]);
        }

        private void SourceRow_Click(object sender, MouseButtonEventArgs e)
        {
            // Each row's Tag carries its list item.
            AirParrotSourceListItem item = (AirParrotSourceListItem)((FrameworkElement)sender).Tag;
            CLRLogger.I(TAG, "[UX] User chose source " + item.FullName);
            // Only Select Area sets a capture area; a plain click mirrors the whole source.
            CaptureArea = null;
            // Any earlier Select Area choice is dropped from both this window and the engine
            // before the new choice is handled.
            AirParrotNativeInstance.ClearCaptureArea();
            UpdateCaptureAreaOverlay();
            switch (item.SourceType)
            {
                case AirParrotSourceListItem.SourceTypes.App:
                    // The window list is fetched again on each click, before the submenu opens.
                    item.ApplicationChildren = AirParrotNativeInstance.GetApplications();
                    OpenSubMenu(item);
                    break;

                case AirParrotSourceListItem.SourceTypes.Media:
                    OpenSubMenu(item);
                    break;

                case AirParrotSourceListItem.SourceTypes.AudioOnly:
                    // Audio Only needs the virtual audio device. Without it the user is prompted
                    // to install it, and the selection stays as it was.
                    if (AirParrotNativeInstance.GetZaltefenVADDeviceId() == null)
                    {
                        ZaltefenVADInstallCheck.PromptForAudioDriverInstall();
                        return;
                    }
                    SelectSource(item);
                    break;

                default:
                    SelectSource(item);
                    break;
            }
        }

        /// <summary>
        /// Makes source the selected source, for the settings and the engine. A row stands for
        /// displays, Extend Desktop and Audio Only; a window or media file chosen in a submenu (or
        /// saved) marks the row of its type.
        /// </summary>
        private void SelectSource(AirParrotSourceListItem source)
        {
            // Finds the row of the same type; display rows must also match DisplayIndex. For
            // example, a saved Display source with index 1 maps to the second display row.
            AirParrotSourceListItem row = Sources.FirstOrDefault(s => s.SourceType == source.SourceType && (s.SourceType != AirParrotSourceListItem.SourceTypes.Display || s.DisplayIndex == source.DisplayIndex));
            // App and Media keep the chosen item, which carries the window or the file. The
            // matching Applications or Media row is only marked.
            if (row != null && source.SourceType != AirParrotSourceListItem.SourceTypes.App && source.SourceType != AirParrotSourceListItem.SourceTypes.Media)
            {
                source = row;
            }

            // The connected state carries over from the old selection to the new one, so switching
            // sources while mirroring keeps the new row shown as connected.
            bool isConnected = AirParrotSourceListItem.SelectedSource != null && AirParrotSourceListItem.SelectedSource.IsConnected;
            if (AirParrotSourceListItem.SelectedSource != null)
            {
                // The old object is cleared as well, because it may be a submenu item that is not
                // in Sources.
                AirParrotSourceListItem.SelectedSource.IsSelected = false;
                AirParrotSourceListItem.SelectedSource.IsConnected = false;
            }
            foreach (AirParrotSourceListItem s in Sources)
            {
                s.IsSelected = s == row;
                s.IsConnected = s == row && isConnected;
            }
            source.IsSelected = true;
            source.IsConnected = isConnected;
            AirParrotSourceListItem.SelectedSource = source;
            AirParrotSettings.SelectedSource = source;
            // Saved on every selection.
            AirParrotSettings.SaveSettings();

            switch (source.SourceType)
            {
                case AirParrotSourceListItem.SourceTypes.Display:
                    AirParrotNativeInstance.SetSource("DISPLAY", source.DisplayIndex.ToString());
                    break;

                case AirParrotSourceListItem.SourceTypes.App:
                    // A zero handle means no window handle is known, as for a source restored from
                    // settings. The search flattens each application into its windows, or into
                    // itself when it has no children.
                    if (source.ApplicationHwnd == 0)
                    {
                        // A saved window is found again by its application and window names.
                        APApplication app = AirParrotNativeInstance.GetApplications().SelectMany(a => a.Children ?? new List<APApplication> { a })
                            .FirstOrDefault(a => a.Name == source.Name && a.WindowName == source.ApplicationWindowName);
                        // When nothing matches, the handle stays 0 and the process id becomes -1;
                        // the 0 is still passed to SetSource.
                        source.ApplicationHwnd = app == null ? 0 : (nint)app.HwndPointer;
                        source.ApplicationProcessId = app == null ? -1 : app.ProcessID;
                    }
                    AirParrotNativeInstance.SetSource("APP", source.ApplicationHwnd.ToString());
                    break;

                case AirParrotSourceListItem.SourceTypes.Media:
                    AirParrotNativeInstance.SetSource("MEDIA", source.MediaFilePath);
                    AirParrotNativeInstance.AddRecentMediaFile(source.MediaFilePath);
                    break;

                default:
                    // Extend Desktop and Audio Only send their enum names upper-cased, for example
                    // EXTENDEDDESKTOP and AUDIOONLY, with no argument.
                    AirParrotNativeInstance.SetSource(source.SourceType.ToString().ToUpper(), null);
                    break;
            }
            // The overlay follows the new selection and closes unless the new source is a
            // connected display.
            UpdateCaptureAreaOverlay();
        }

        /// <summary>Opens the submenu of a source or receiver row beside it; the menu is disabled while it is open.</summary>
        private void OpenSubMenu(AirParrotListItemBase item)
        {
            // A receiver has a submenu only while it is connected. Source rows set HasSubMenu when
            // LoadSources creates them.
            if (!item.HasSubMenu)
            {
                return;
            }
            ListBox listBox = item is AirParrotSourceListItem ? SourcesListBox : DestinationsListBox;
            // The row's container must already be generated, because its screen position is read
            // below.
            ListBoxItem listBoxItem = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromItem(item);

            SubMenuWindow subMenu = new SubMenuWindow(item, this, this, listBoxItem);
            subMenu.PrimaryScreenWorkingArea = PrimaryScreenWorkingArea;
            subMenu.Width = ActualWidth;
            // PointToScreen returns device pixels, and TransformFromDevice turns them into WPF
            // units. For example, at 150% scaling a row at screen y 300 px gives Top 200.
            System.Windows.Media.Matrix fromDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            Point rowTop = fromDevice.Transform(listBoxItem.PointToScreen(new Point(0, 0)));
            subMenu.Left = Left + ActualWidth;
            subMenu.Top = rowTop.Y;
            // Stops the submenu at the bottom of the primary working area, converted the same way.
            subMenu.MaxHeight = fromDevice.Transform(new Point(0, PrimaryScreenWorkingArea.Bottom)).Y - subMenu.Top;
            // On close the menu is enabled again, a source picked in the submenu is selected, and
            // a receiver's volume is read back from the engine.
            subMenu.Closed += (s, e) =>
            {
                OpenSubMenuWindow = null;
                SetEnabledState(true);
                if (subMenu.SelectedSubMenu is AirParrotSourceListItem chosen)
                {
                    SelectSource(chosen);
                }
                if (item is AirParrotDestinationListItem destination)
                {
                    destination.VolumeLevel = AirParrotNativeInstance.GetVolumeLevelForDevice(destination.Service);
                }
            };
            // The main menu stays disabled until the submenu closes.
            SetEnabledState(false);
            OpenSubMenuWindow = subMenu;
            subMenu.Show();
        }

        /// <summary>Lets the user mirror part of a display; Cancel keeps the whole display.</summary>
        private void SelectAreaButton_Click(object sender, RoutedEventArgs e)
        {
            AirParrotSourceListItem item = (AirParrotSourceListItem)((Button)sender).Tag;
            // DisplayIndex is the AllScreens position set in LoadDesktops.
            WinForms.Screen screen = WinForms.Screen.AllScreens[item.DisplayIndex];
            System.Drawing.Rectangle workingArea = screen.WorkingArea;
            // Makes the working area relative to the screen's top-left corner. For example, a
            // screen at x 1920 whose working area starts at 1920,0 gives 0,0.
            workingArea.Offset(-screen.Bounds.X, -screen.Bounds.Y);

            ScreenSelectionAreaWindow selectionWindow = new ScreenSelectionAreaWindow(screen.Bounds, workingArea);
            selectionWindow.ShowDialog();

            // A NaN width means no area was chosen, so the capture area is cleared.
            if (double.IsNaN(selectionWindow.LastWidth))
            {
                CaptureArea = null;
                AirParrotNativeInstance.ClearCaptureArea();
            }
            else
            {
                CaptureArea = new Rect(selectionWindow.LastLeft, selectionWindow.LastTop, selectionWindow.LastWidth, selectionWindow.LastHeight);
                AirParrotNativeInstance.SetCaptureArea(selectionWindow.LastLeft, selectionWindow.LastTop, selectionWindow.LastWidth, selectionWindow.LastHeight);
            }
            // Selecting the display again refreshes the engine source and shows or hides the
            // overlay.
            SelectSource(item);
        }

        /// <summary>Frames the capture area while a display is mirrored.</summary>
        private void UpdateCaptureAreaOverlay()
        {
            AirParrotSourceListItem source = AirParrotSourceListItem.SelectedSource;
            // The frame shows only when all four hold: an area is set, a source is selected, that
            // source is a display, and it is connected.
            if (CaptureArea != null && source != null && source.SourceType == AirParrotSourceListItem.SourceTypes.Display && source.IsConnected)
            {
                if (CaptureAreaOverlay == null)
                {
                    CaptureAreaOverlay = new DisplayOverlayItem(CaptureArea.Value);
                    CaptureAreaOverlay.BorderBrush = System.Windows.Media.Brushes.Red;
                    CaptureAreaOverlay.BorderThickness = new Thickness(3);
                    CaptureAreaOverlay.Show();
                }
                // An open overlay is moved to the current area instead of being reopened.
                CaptureAreaOverlay.Frame = CaptureArea.Value;
            }
            else if (CaptureAreaOverlay != null)
            {
                CaptureAreaOverlay.Close();
                CaptureAreaOverlay = null;
            }
        }
        #endregion

        #region Receivers
        private void Engine_ServiceFound(SQMDNSService service)
        {
            AirParrotDestinationListItem destination = new AirParrotDestinationListItem(service);
            Destinations.Add(destination);
            // Auto reconnect targets only the most recent destination, matched by raw service
            // name. An empty recent list gives null, which never matches.
            if (AirParrotSettings.AutoReconnect && AirParrotNativeInstance.GetRecentDestinations().FirstOrDefault() == service.Name)
            {
                CLRLogger.I(TAG, "[UX] Reconnecting to " + destination.Name);
                ConnectDestination(destination);
            }
        }

        private void Engine_ServiceLost(SQMDNSService service)
        {
            // Rows are matched with == against each row's Service.
            AirParrotDestinationListItem destination = Destinations.FirstOrDefault(d => d.Service == service);
            if (destination != null)
            {
                Destinations.Remove(destination);
            }
        }

        private void DestinationRow_Click(object sender, MouseButtonEventArgs e)
        {
            AirParrotDestinationListItem destination = (AirParrotDestinationListItem)((FrameworkElement)sender).Tag;
            if (destination.IsConnected)
            {
                CLRLogger.I(TAG, "[UX] User disconnects " + destination.Name);
                // The row's state changes later, when DeviceDisconnected arrives.
                AirParrotNativeInstance.DisconnectFromDevice(destination.Service);
            }
            else
            {
                CLRLogger.I(TAG, "[UX] User connects " + destination.Name);
                ConnectDestination(destination);
            }
        }

        private void DestinationSubMenuButton_Click(object sender, RoutedEventArgs e)
        {
            OpenSubMenu((AirParrotDestinationListItem)((Button)sender).Tag);
        }

        /// <summary>
        /// Connects the receiver to the selected source, asking for its password while the engine
        /// needs one; a saved password is tried first.
        /// </summary>
        private void ConnectDestination(AirParrotDestinationListItem destination)
        {
            // The password key is built from the raw service name, and the stored value is
            // encrypted with ZaltefenEncryption.
            string passwordKey = "Password_" + destination.Service.Name;
            string savedPassword = GetKVStoreValue(passwordKey);
            ConnectResult result = AirParrotNativeInstance.ConnectToDevice(destination.Service, String.IsNullOrEmpty(savedPassword) ? null : ZaltefenEncryption.DecryptString(savedPassword));
            // Asks again for as long as the engine wants a password. A null password means the
            // window was cancelled, and the attempt ends silently.
            while (result == ConnectResult.PasswordNeeded)
            {
                PasswordWindow passwordWindow = new PasswordWindow(destination.Service);
                passwordWindow.Owner = this;
                passwordWindow.Loaded += (s, e) => passwordWindow.SetPasswordTextBoxFocus();
                passwordWindow.ShowDialog();
                if (passwordWindow.Password == null)
                {
                    return;
                }
                result = AirParrotNativeInstance.ConnectToDevice(destination.Service, passwordWindow.Password);
                // Saved only once the typed password has actually connected.
                if (passwordWindow.SavePassword && result == ConnectResult.Connected)
                {
                    SetValueInKVStore(passwordKey, ZaltefenEncryption.EncryptString(passwordWindow.Password), false, false);
                }
            }
            // Only Failed shows a message; any other result ends quietly.
            if (result == ConnectResult.Failed)
            {
                MessageWindow.ShowDialog("Unable to connect to " + destination.Name + ".", this);
            }
        }

        private void Engine_DeviceConnected(SQMDNSService service)
        {
            AirParrotDestinationListItem destination = Destinations.FirstOrDefault(d => d.Service == service);
            if (destination != null)
            {
                // Setting IsConnected also enables the receiver's submenu.
                destination.IsConnected = true;
                destination.VolumeLevel = AirParrotNativeInstance.GetVolumeLevelForDevice(service);
            }
            // Any connection marks the selected source as connected.
            SetSourceConnected(true);
        }

        private void Engine_DeviceDisconnected(SQMDNSService service)
        {
            AirParrotDestinationListItem destination = Destinations.FirstOrDefault(d => d.Service == service);
            if (destination != null)
            {
                destination.IsConnected = false;
            }
            // The source stays connected while any receiver still is.
            SetSourceConnected(Destinations.Any(d => d.IsConnected));
        }

        /// <summary>
        /// Sets both the selected object, which may be a submenu item, and its row. It then
        /// refreshes the overlay and the reminder timer, which both depend on IsConnected.
        /// </summary>
        private void SetSourceConnected(bool isConnected)
        {
            if (AirParrotSourceListItem.SelectedSource != null)
            {
                AirParrotSourceListItem.SelectedSource.IsConnected = isConnected;
            }
            foreach (AirParrotSourceListItem row in Sources)
            {
                row.IsConnected = row.IsSelected && isConnected;
            }
            UpdateCaptureAreaOverlay();
            RestartMirroringReminderTimer();
        }
        #endregion

        #region Mirroring reminder
        private void RestartMirroringReminderTimer()
        {
            // Stopping first restarts the full interval. The timer runs only while the reminder is
            // on and the selected source is connected.
            MirroringReminderTimer.Stop();
            if (AirParrotSettings.MirroringReminder && AirParrotSourceListItem.SelectedSource != null && AirParrotSourceListItem.SelectedSource.IsConnected)
            {
                // MirroringReminderLength is a number of minutes.
                MirroringReminderTimer.Interval = TimeSpan.FromMinutes(AirParrotSettings.MirroringReminderLength);
                MirroringReminderTimer.Start();
            }
        }

        private void MirroringReminderTimer_Tick(object sender, EventArgs e)
        {
            // Stopped so that only one reminder is open at a time; closing it starts the timer
            // again if mirroring is still on.
            MirroringReminderTimer.Stop();
            MirroringReminderWindow reminderWindow = new MirroringReminderWindow();
            reminderWindow.AirParrotNativeInstance = AirParrotNativeInstance;
            // Bounds is static. The default Rect means no position has been stored yet, so the
            // window is centred instead.
            if (MirroringReminderWindow.Bounds != default(Rect))
            {
                reminderWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                reminderWindow.Left = MirroringReminderWindow.Bounds.Left;
                reminderWindow.Top = MirroringReminderWindow.Bounds.Top;
            }
            else
            {
                reminderWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            reminderWindow.Closed += (s, args) => RestartMirroringReminderTimer();
            reminderWindow.Show();
        }
        #endregion

        #region AirParrot Remote
        internal bool VerifyRemoteDevicePairing(string name, string code, int id)
        {
            bool paired = AirParrotNativeInstance.VerifyRemotePairing(name, code, id);
            CLRLogger.I(TAG, "[UX] Pairing " + name + ": " + paired);
            if (paired)
            {
                // Only a successful pairing refreshes the open Preferences window's list of
                // remotes.
                OpenPreferencesWindow?.UpdatePairedRemotes();
            }
            return paired;
        }

        internal void DenyRemotePairing(int id)
        {
            AirParrotNativeInstance.DenyRemotePairing(id);
        }
        #endregion

        #region Menu items
        private void PreferencesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenPreferencesWindow = new PreferencesWindow();
            OpenPreferencesWindow.Owner = this;
            OpenPreferencesWindow.ShowDialog();
            // Cleared once the modal dialog returns, so later driver and pairing updates skip it.
            OpenPreferencesWindow = null;
        }

        private void AutoReconnectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's own check state is the new value.
            AirParrotSettings.AutoReconnect = AutoReconnectMenuItem.IsChecked;
            AirParrotSettings.SaveSettings();
        }

        /// <summary>The engine takes the new cursor setting the way it takes Preferences' settings.</summary>
        private void ShowMouseCursorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AirParrotSettings.ShowMouseCursor = ShowMouseCursorMenuItem.IsChecked;
            AirParrotSettings.SaveSettings();
            // Pushed to the engine at once, like the settings Preferences saves.
            ApplySettingsToEngine();
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow();
            aboutWindow.Owner = this;
            aboutWindow.ShowDialog();
        }

        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        internal static void ShowHelp()
        {
            Process.Start(App.GetHelpUrl());
        }
        #endregion

        #region Settings and menu state
        /// <summary>Called when Preferences saves.</summary>
        internal void SettingsDidChange()
        {
            // Same order as startup: the engine first, then the log, then the reminder timer,
            // whose interval may have changed.
            ApplySettingsToEngine();
            AirParrotSettings.LogSettings();
            RestartMirroringReminderTimer();
        }

        private void ApplySettingsToEngine()
        {
            // The Subtitles enum name is sent upper-cased.
            AirParrotNativeInstance.ApplySettings(AirParrotSettings.MaxFrameRate,
                                                  AirParrotSettings.Force720p,
                                                  AirParrotSettings.Subtitles.ToString().ToUpper(),
                                                  AirParrotSettings.ShowMouseCursor,
                                                  AirParrotSettings.UseClassicDesktopCapture,
                                                  AirParrotSettings.PreferredLanguage,
                                                  AirParrotSettings.LoggingLevel);
        }

        internal void SetEnabledState(bool isEnabled)
        {
            // Disabling the panel while a submenu is open keeps the main rows from taking clicks.
            MenuPanel.IsEnabled = isEnabled;
        }

        /// <summary>Closes an open submenu and, in tray mode, hides the menu.</summary>
        internal void HideMenu()
        {
            // An open submenu is closed out even when not in tray mode; only tray mode then hides
            // the menu.
            OpenSubMenuWindow?.CloseOut();
            if (App.SystemTrayMode)
            {
                Hide();
            }
        }
        #endregion
    }
}
