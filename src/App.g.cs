#pragma warning disable 1591

namespace AirParrot3 {
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        
        private static string TAG = "App";
        
        private const string BACKUPPURCHASEURL = "https://store.example/#buy";
        
        private const string HELPURL = "https://help.example/";
        
        private const int MAXOPENEXCEPTIONMESSAGECOUNT = 3;
        
        internal const string APPNAME = "AirParrot 3";
        
        private const string UPDATEURL32 = "https://updates-prod.example/AirParrot3/Windows/AirParrot3-32.xml";
        
        private const string UPDATEURL64 = "https://updates-prod.example/AirParrot3/Windows/AirParrot3-64.xml";
        
        private const string UPDATESTATSURL32 = "https://updates-prod.example/AirParrot3/Windows/updateCheck32/";
        
        private const string UPDATESTATSURL64 = "https://updates-prod.example/AirParrot3/Windows/updateCheck64/";
        
        private const string UPDATEURL32QA = "https://updates-qa.example/AirParrot3/Windows/AirParrot3-32.xml";
        
        private const string UPDATEURL64QA = "https://updates-qa.example/AirParrot3/Windows/AirParrot3-64.xml";
        
        private const string UPDATESTATSURL32QA = "https://updates-qa.example/AirParrot3/Windows/updateCheck32/";
        
        private const string UPDATESTATSURL64QA = "https://updates-qa.example/AirParrot3/Windows/updateCheck64/";
        
        private static System.Windows.Media.ImageSource CachedIcon = null;
        
        private static int OpenExceptionMessageCount = 0;
        
        private static bool UpdaterInitialized = false;
        
        internal static bool AllowToOpen = true;
        
        private static ZaltefenWPFUpdater.ZaltefenUpdater UpdaterInstance;
        
        internal static bool SystemTrayMode = false;
        
        public App() {
            ZaltefenWPFObjects.ZaltefenSettings.AppName = APPNAME;
            ZaltefenWPFObjects.ZaltefenSettings.UseAppDataRoamingFolder = ZaltefenWPFObjects.ZaltefenWindowsRegistry.UseRoamingFolder;
            bool showDebugOptions = false;
            if (!ZaltefenWPFObjects.ZaltefenWPFExtendedFunctionality.TryParseBool(System.Configuration.ConfigurationManager.AppSettings.Get("ShowDebugMenuOptions"), out showDebugOptions)) {
                showDebugOptions = false;
            }
            if (showDebugOptions) {
                if (!string.IsNullOrEmpty(AirParrotConfigSettings.LocationCode)) {
                    try {
                        AirParrot3.Properties.Resources.Culture = new System.Globalization.CultureInfo(AirParrotConfigSettings.LocationCode);
                    }
                    catch (System.Exception) {
                    }
                }
            }
            else {
                AirParrot3.Properties.Resources.Culture = new System.Globalization.CultureInfo("en-US");
            }
            ZaltefenWPFControls.MessageWindow.OkButtonDefaultText = "OK";
        }
        
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e) {
            ZaltefenWPFObjects.ZaltefenWindowsEnvironment.AppCurrent = System.Windows.Application.Current;
            ZaltefenWPFObjects.ZaltefenWindowsEnvironment.AppGuid = ((System.Runtime.InteropServices.GuidAttribute)(System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false).GetValue(0))).Value.ToString();
            ZaltefenWPFObjects.ZaltefenWindowsEnvironment.AppName = APPNAME;
            ZaltefenWPFObjects.ZaltefenWindowsEnvironment.AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ZaltefenWPFObjects.ZaltefenWindowsEnvironment.LogStartup = AirParrotConfigSettings.LogStartup;
            ZaltefenWPFObjects.ZaltefenWindowsEnvironment.ClearStartupLog();
            if (CheckForOtherOpenInstances()) {
                return;
            }
            System.AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        private void Application_SessionEnding(object sender, System.Windows.SessionEndingCancelEventArgs e) {
            ZaltefenWPFObjects.ZaltefenCommonLogger.WriteLine("[UX] [App] Detected application session ending.  Closing.");
            AirParrot3.MainWindow.CloseBecauseOfAppSessionEnding();
        }
        
        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e) {
            System.Exception exception = (e.ExceptionObject as System.Exception);
            if ((exception == null)) {
                exception = new System.Exception("UNHANDLED EXCEPTION FROM CURRENT DOMAIN");
            }
            // This handler can run on a worker thread; the error window and the shutdown run on the UI thread.
            this.Dispatcher.Invoke(new System.Action(() => {
                GracefullyHandleException(exception);
                System.Windows.Application.Current.Shutdown();
            }));
        }
        
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            System.Exception exception = e.Exception;
            if ((exception == null)) {
                exception = new System.Exception("UNHANDLED EXCEPTION FROM DISPATCHER");
            }
            GracefullyHandleException(exception);
            e.Handled = true;
            System.Windows.Application.Current.Shutdown();
        }
        
        private void GracefullyHandleException(System.Exception exception) {
            if ((exception == null)) {
                return;
            }
            if ((OpenExceptionMessageCount >= MAXOPENEXCEPTIONMESSAGECOUNT)) {
                return;
            }
            System.DateTime now = System.DateTime.Now;
            string fileName = ("AirParrot3Error_" 
                        + (now.ToString("yyyyMMddHHmmss") + ".log"));
            string filePath = System.IO.Path.Combine(ZaltefenWPFObjects.ZaltefenWindowsEnvironment.GetDefaultOutputFileDirectory(ZaltefenWPFObjects.ZaltefenWindowsRegistry.UseRoamingFolder), fileName);
            using (System.IO.TextWriter tw = new System.IO.StreamWriter(filePath, true)) {
                tw.WriteLine(("The error time: " 
                                + (now.ToShortDateString() + (" " + now.ToShortTimeString()))));
                for (; (exception != null); exception = exception.InnerException) {
                    tw.WriteLine(("Exception: " + exception.ToString()));
                }
            }
            ZaltefenWPFControls.MessageWindow messageWindow = new ZaltefenWPFControls.MessageWindow(("AirParrot 3 has encountered an error and must now close. A log has been created at " 
                            + filePath));
            App app = (App)System.Windows.Application.Current;
            if (((app.MainWindow != null) 
                        && (app.MainWindow.GetType() == typeof(MainWindow)))) {
                MainWindow currentMainWindow = ((MainWindow)(app.MainWindow));
                if ((currentMainWindow != null)) {
                    if (currentMainWindow.IsVisible) {
                        messageWindow.Owner = currentMainWindow;
                    }
                    else if (((currentMainWindow.OwnedWindows != null) 
                                && (currentMainWindow.OwnedWindows.Count > 0))) {
                        foreach (System.Windows.Window window in currentMainWindow.OwnedWindows) {
                        }
                    }
                }
            }
            if ((messageWindow.Owner == null)) {
                messageWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            else {
                System.Windows.Window window = messageWindow.Owner;
                if (!window.IsVisible) {
                    window.Show();
                }
                if (!window.IsActive) {
                    window.Activate();
                }
            }
            OpenExceptionMessageCount = (OpenExceptionMessageCount + 1);
            try {
                messageWindow.Topmost = true;
                messageWindow.ShowDialog();
                OpenExceptionMessageCount = (OpenExceptionMessageCount - 1);
            }
            catch {
            }
        }

        private static void UpdaterInstance_InstallingUpdate(object sender, System.Windows.RoutedEventArgs e) {
            AirParrot3.MainWindow.CloseBecauseOfUpdating();
        }

        private bool CheckForOtherOpenInstances() {
            AllowToOpen = !ZaltefenWPFObjects.ZaltefenWindowsEnvironment.CheckForOtherOpenInstances();
            return !AllowToOpen;
        }

        /// <summary>
        /// Checks for updates before the application starts up.
        /// </summary>
        /// <returns>Whether the app should close for an update.</returns>
        public static bool CheckForUpdates() {
            App.InitializeUpdater();
            bool result = false;
            try {
                result = App.UpdaterInstance.CheckForUpdates();
            }
            catch (System.Exception e) {
                Zaltefen.CLRLogger.I(TAG, "[UX] [Update] Unable to check for update. Exception: " + e.Message);
                Zaltefen.CLRLogger.I(TAG, "[UX] [Update] Unable to check for update. Exception: " + e.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Checks for updates for the app, running asynchronously so that it does not block the UI thread.
        /// </summary>
        /// <param name="uiThreadDispatcher">The dispatcher to run on the UI thread.</param>
        /// <param name="forceCheck">Whether to force a check (ignores whether the user wants to check for updates on startup).</param>
        internal static void CheckForUpdatesAsync(System.Windows.Threading.Dispatcher uiThreadDispatcher, bool forceCheck) {
            App.InitializeUpdater();
            try {
                App.UpdaterInstance.UiThreadDispatcher = uiThreadDispatcher;
                App.UpdaterInstance.CheckForUpdatesAsync(forceCheck);
            }
            catch (System.Exception e) {
                Zaltefen.CLRLogger.I(TAG, "[UX] [Update] Unable to check for update asynchronously. Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Gets the URL to send the user to if they need to purchase the app.
        /// </summary>
        /// <returns>Returns the URL for purchasing the app.</returns>
        public static string GetBackupPurchaseURL() {
            return App.BACKUPPURCHASEURL;
        }

        /// <summary>
        /// Gets the URL for the app's help site.
        /// </summary>
        /// <returns>Returns the URL for the app's help site.</returns>
        public static string GetHelpUrl() {
            return App.HELPURL;
        }

        /// <summary>
        /// Gets the ICO file to display when the application has shut down or prompted the user for updates.
        /// </summary>
        /// <returns>Returns the ICO file to display when the application has shut down or prompted the user for updates.</returns>
        internal static System.Windows.Media.ImageSource GetIcon() {
            if ((App.CachedIcon == null)) {
                App.CachedIcon = System.Windows.Media.Imaging.BitmapFrame.Create(new System.Uri("pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Icons/AirParrot.ico", System.UriKind.RelativeOrAbsolute));
            }
            return App.CachedIcon;
        }

        /// <summary>
        /// Initializes the updater object with the update URL and the stats URL.
        /// </summary>
        private static void InitializeUpdater() {
            if ((App.UpdaterInitialized == false)) {
                string updateUrl = null;
                string updateStatsUrl = null;
                if (ZaltefenWPFObjects.ZaltefenWindowsEnvironment.Is64BitOs) {
                    if (AirParrotConfigSettings.UseQAEndpoints) {
                        updateUrl = App.UPDATEURL64QA;
                        updateStatsUrl = App.UPDATESTATSURL64QA;
                    }
                    else {
                        updateUrl = App.UPDATEURL64;
                        updateStatsUrl = App.UPDATESTATSURL64;
                    }
                }
                else {
                    if (AirParrotConfigSettings.UseQAEndpoints) {
                        updateUrl = App.UPDATEURL32QA;
                        updateStatsUrl = App.UPDATESTATSURL32QA;
                    }
                    else {
                        updateUrl = App.UPDATEURL32;
                        updateStatsUrl = App.UPDATESTATSURL32;
                    }
                }
                App.UpdaterInstance = new ZaltefenWPFUpdater.ZaltefenUpdater(updateUrl,
                                                                        System.Reflection.Assembly.GetEntryAssembly(),
                                                                        true,
                                                                        updateStatsUrl,
                                                                        GetIcon());
                App.UpdaterInstance.AppWillHandleClosing = true;
                App.UpdaterInstance.ForceTLS12 = true;
                App.UpdaterInstance.InstallingUpdate += new System.Windows.RoutedEventHandler(UpdaterInstance_InstallingUpdate);

                ZaltefenWPFUpdater.ZaltefenUpdater.SupportContact = "support@vendor.example";

                App.UpdaterInitialized = true;
            }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.App_DispatcherUnhandledException);
            this.SessionEnding += new System.Windows.SessionEndingCancelEventHandler(this.Application_SessionEnding);
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main() {
            AirParrot3.App app = new AirParrot3.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore 1591
