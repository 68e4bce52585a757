/*
 * Reads and writes settings in the Windows registry. Most of them are cached in static fields
 * guarded by a Loaded flag. Each Check method sets its flag first, then reads with
 * RegistryRootKeys.Any, so a value may come from the machine-wide hive. For launch-at-login and
 * tray mode, the hive found is remembered in a SetInLocalMachine field. Store methods write to
 * CurrentUser and clear the flag, so the next get rereads from the registry. BLNeedsValidated and
 * PhonedHome read the registry on every get, while TrialStartDate lives only in memory.
 */
using System;
using System.Reflection;

using Microsoft.Win32;

using Zaltefen;
using ZaltefenWPFObjects;

namespace AirParrot3
{
	/// <summary>
	/// Registry storage and retrieval methods for AirParrot-specific settings. More generic functionality
	/// belongs in the ZaltefenWindowsRegistry class.
	/// </summary>
    public class AirParrotRegistrySettings : ZaltefenWindowsRegistry
    {		
		/// <summary>
		/// Tag passed to every CLRLogger call in this class.
		/// </summary>
		private static string TAG = "Registry";

		private static bool DisableAutoUpdatesLoaded = false;
		private static bool _DisableAutoUpdates = false;

		private static bool LaunchAtLoginLoaded = false;
		private static bool _LaunchAtLogin;

		private static bool _LaunchAtLoginSetInLocalMachine;

		private static bool LicenseKeyLoaded = false;
		private static string _LicenseKey;

		private static bool LastKeyCheckTimeLoaded = false;
		private static Nullable<DateTime> _LastKeyCheckTime;

		private static bool OpenMenuAtStartupLoaded = false;
		private static bool _OpenMenuAtStartup = true;

		private static bool SystemTrayModeLoaded = false;
		private static bool _SystemTrayMode = false;

		private static bool _SystemTrayModeSetInLocalMachine;

        private static DateTime _TrialStartDate;

		private static bool WebViewBrowserVersionLoaded = false;
		private static ZaltefenWebBrowserUtility.WebViewBrowserVersions _WebViewBrowserVersion = ZaltefenWebBrowserUtility.WebViewBrowserVersions.IE11;

		#region Public Properties

        //Tracks when data was last sent successfully to the BL server, so that
        //sessions are not missed when the app is started and closed without reaching it
        public static Boolean BLNeedsValidated
        {
            get
            {
                // The value holds Base64 text of DateTime.Now.ToString(), which is parsed back
                // with DateTime.TryParse. An empty, missing or unparsable value therefore means
                // validation is due.
                string blVal = ZaltefenWindowsRegistry.Read(RegistryRootKeys.CurrentUser, "Software\\Zaltefen\\AirParrot 3", "blv");
                CLRLogger.I(TAG, "blv Value string was [" + blVal + "]");

                if (String.IsNullOrEmpty(blVal))
                    //No value stored, validate
                    return true;

                //The value is stored encoded
                blVal = ZaltefenEncryption.DecodeFromBase64(blVal);

                DateTime dtCheck;
                if (!DateTime.TryParse(blVal, out dtCheck))
                    //bad blv, validate again
                    return true;

                // If the stored moment is T, this returns false until T plus 72 hours has passed,
                // and true after that.
                if (DateTime.Now > dtCheck.AddDays(3))
                    //BL hasn't been validated in 3 days, return true
                    return true;
                else
                    //Less than 3 days have elapsed since the last BL validation
                    return false;
            }
            set
            {
                // Setting true stamps the current local time, which starts a new three-day window.
                // Setting false writes an empty string, so the next get returns true.
                if (value)
                {
                    //Store the time the BL was last validated, encoded
                    string dtNow = ZaltefenEncryption.EncodeToBase64(DateTime.Now.ToString());
                    ZaltefenWindowsRegistry.Write(RegistryRootKeys.CurrentUser, "Software\\Zaltefen\\AirParrot 3", "blv", dtNow);
                }
                else
                    //Clear the stored time so that validation happens again
                    ZaltefenWindowsRegistry.Write(RegistryRootKeys.CurrentUser, "Software\\Zaltefen\\AirParrot 3", "blv", "");

            }
        }

        public static bool DisableAutoUpdates
		{
			get
			{
				// CheckDisableAutoUpdates sets the flag even when parsing fails, and no setter
				// resets it. The first result is therefore kept for the process lifetime.
				if (!DisableAutoUpdatesLoaded)
				{
					_DisableAutoUpdates = CheckDisableAutoUpdates();
				}
				return _DisableAutoUpdates;
			}
		}

		public static bool LaunchAtLogin
		{
			get
			{
				if (!LaunchAtLoginLoaded)
				{
					_LaunchAtLogin = CheckLaunchAtLogin();
				}
				return _LaunchAtLogin;
			}
			set
			{
				// The cache is updated right away, but StoreLaunchAtLogin clears the flag. The
				// next get rereads the Run key, which may come from LocalMachine.
				_LaunchAtLogin = value;
				StoreLaunchAtLogin(_LaunchAtLogin);
			}
		}

		/// <summary>
		/// Reading this first triggers the same registry check as LaunchAtLogin. The field it
		/// returns is only ever set to true, so once a machine-wide entry is seen it stays true.
		/// </summary>
		public static bool LaunchAtLoginSetInLocalMachine
		{
			get
			{
				if (!LaunchAtLoginLoaded)
				{
					_LaunchAtLogin = CheckLaunchAtLogin();
				}
				return _LaunchAtLoginSetInLocalMachine;
			}
		}

		public static string LicenseKey
		{
			get
			{
				if (!LicenseKeyLoaded)
				{
					_LicenseKey = CheckLicenseKey();
				}
				return _LicenseKey;
			}
			set
			{
				// Null or empty keys are ignored, leaving both the cache and the registry
				// unchanged.
				if (!string.IsNullOrEmpty(value))
				{
					_LicenseKey = value;
					StoreLicenseKey(value);
				}
			}
		}

		public static Nullable<DateTime> LastKeyCheckTime
		{
			get
			{
				if (!LastKeyCheckTimeLoaded)
				{
                    CheckLicenseKey();
				}
				return _LastKeyCheckTime;
			}
            set
            {
                _LastKeyCheckTime = value;
            }
		}

		public static bool OpenMenuAtStartup
		{
			get
			{
				if (!OpenMenuAtStartupLoaded)
				{
					_OpenMenuAtStartup = CheckOpenMenuAtStartup();
				}
				return _OpenMenuAtStartup;
			}
		}

        /// <summary>
        /// Stores whether we've reported a new install yet to the admin portal
        /// </summary>
        public static bool PhonedHome
        {
            get
            {
                string str = ZaltefenWindowsRegistry.Read(RegistryRootKeys.CurrentUser, "Software\\Zaltefen\\AirParrot 3", "ph");

                bool bval = false;
                // A missing or unparsable value means no install report has been made yet, so this
                // returns false.
                if (ZaltefenWPFExtendedFunctionality.TryParseBool(str, out bval) == false)
                {
                    return false;
                }
                return bval;
            }

            set
            {
                // Stored as the text of bool.ToString(), which TryParseBool reads back in the
                // getter.
                ZaltefenWindowsRegistry.Write(RegistryRootKeys.CurrentUser, "Software\\Zaltefen\\AirParrot 3", "ph", value.ToString());
            }
        }

        public static bool SystemTrayMode
		{
			get
			{
				if (!SystemTrayModeLoaded)
				{
					_SystemTrayMode = CheckSystemTrayMode();
				}
				return _SystemTrayMode;
			}
			set
			{
				_SystemTrayMode = value;
				StoreSystemTrayMode(_SystemTrayMode);
			}
		}

		public static bool SystemTrayModeSetInLocalMachine
		{
			get
			{
				if (!SystemTrayModeLoaded)
				{
					_SystemTrayMode = CheckSystemTrayMode();
				}
				return _SystemTrayModeSetInLocalMachine;
			}
		}

        /// <summary>
        /// Tracks when the trial was started
        /// </summary>
        public static DateTime TrialStartDate
        {
            get
            {
                return _TrialStartDate;
            }

            set
            {
                _TrialStartDate = value;
            }
        }

        public static ZaltefenWebBrowserUtility.WebViewBrowserVersions WebViewBrowserVersion
		{
			get
			{
				if (!WebViewBrowserVersionLoaded)
				{
					_WebViewBrowserVersion = CheckWebViewBrowserVersion();
				}
				return _WebViewBrowserVersion;
			}
		} 
		#endregion Public Properties

		#region Private Methods

		private static bool CheckDisableAutoUpdates()
		{
			DisableAutoUpdatesLoaded = true;
			string str = ZaltefenWindowsRegistry.Read(RegistryRootKeys.Any, "Software\\Zaltefen\\AirParrot 3", "DisableAutoUpdates");
			bool bval = false;
			// When parsing fails, including when the value is missing, the current field value is
			// kept as the default.
			if (ZaltefenWPFExtendedFunctionality.TryParseBool(str, out bval) == false)
			{
				return _DisableAutoUpdates;
			}
			return bval;
		}

		private static bool CheckLaunchAtLogin()
		{
			LaunchAtLoginLoaded = true;
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			string assemblyName = myAssembly.GetName().Name;

			RegistryRootKeys rootKeys = RegistryRootKeys.NotFound;

            // The Run entry is named after the assembly. Launch-at-login counts as on only when
            // the entry equals this executable's path, compared case-insensitively via ToUpper. An
            // entry pointing at another path counts as off.
            string w = ZaltefenWindowsRegistry.Read(RegistryRootKeys.Any, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", assemblyName, out rootKeys);
			if (rootKeys == RegistryRootKeys.LocalMachine)
			{
				_LaunchAtLoginSetInLocalMachine = true;
			}

			if (string.IsNullOrEmpty(w))
			{
				return false;
			}
			if (w.ToUpper() == myAssembly.Location.ToUpper())
			{
				return true;
			}
			return false;
		}

		private static string CheckLicenseKey()
		{
			LicenseKeyLoaded = true;
            LastKeyCheckTimeLoaded = true;
			// The KH value is decrypted and split on '|' into the key and a check timestamp. If
			// there is no '|', reading keyStr[1] throws, and the catch returns null.
			string str = ZaltefenWindowsRegistry.Read(RegistryRootKeys.Any, "Software\\Zaltefen\\AirParrot 3", "KH");

			if (string.IsNullOrEmpty(str))
			{
				return null;
			}
			str = ZaltefenEncryption.DecryptString(str);
			string[] keyStr = str.Split(new char[] { '|' });
			//first element is license key, second is last check date
			try
			{
				Nullable<DateTime> lastDT = null;
				// The timestamp must parse to a non-null DateTime, or the whole stored key is
				// rejected as null. Only the key text before the first '|' is returned.
				if (ZaltefenWPFExtendedFunctionality.TryParseDateTime(keyStr[1], out lastDT) == false)
				{
					CLRLogger.V(TAG, "Bad license data stored. (Failed previous check)");
					return null;
				}
				if (lastDT.HasValue == false)
				{
					CLRLogger.V(TAG, "Bad license data stored. (Failed previous check)");
					return null;
				}
			}
			catch (Exception ex)
			{
				CLRLogger.V(TAG, "Bad license data stored. Exception: " + ex.Message);
                return null;
			}

            return (string)keyStr[0];
		}

		private static bool CheckOpenMenuAtStartup()
		{
			OpenMenuAtStartupLoaded = true;
			string str = ZaltefenWindowsRegistry.Read(RegistryRootKeys.Any, "Software\\Zaltefen\\AirParrot 3", "OpenMenuAtStartup");
			bool bval = false;
			if (ZaltefenWPFExtendedFunctionality.TryParseBool(str, out bval) == false)
			{
				return _OpenMenuAtStartup;
			}
			return bval;
		}

		private static bool CheckSystemTrayMode()
		{
			SystemTrayModeLoaded = true;
			RegistryRootKeys localMachineKey = RegistryRootKeys.NotFound;
			// Besides the value, this records which hive it came from, so
			// SystemTrayModeSetInLocalMachine can tell a machine-wide setting apart.
			string str = ZaltefenWindowsRegistry.Read(RegistryRootKeys.Any, "Software\\Zaltefen\\AirParrot 3", "SystemTrayMode", out localMachineKey);
			if (localMachineKey == RegistryRootKeys.LocalMachine)
			{
				_SystemTrayModeSetInLocalMachine = true;
			}
			bool bval = false;
			if (ZaltefenWPFExtendedFunctionality.TryParseBool(str, out bval) == false)
			{
				return _SystemTrayMode;
			}
			return bval;
		}

		private static ZaltefenWebBrowserUtility.WebViewBrowserVersions CheckWebViewBrowserVersion()
		{
			WebViewBrowserVersionLoaded = true;
			// Browser-version settings are keyed by the manifest module name, which is the
			// executable's file name.
			return ZaltefenWebBrowserUtility.CheckWebViewBrowserVersion(Assembly.GetExecutingAssembly().ManifestModule.Name);
		}

		#endregion Private Methods

		#region Public Methods

        public static void ForceExpireLicense()
        {
            //Clears the stored key so the app falls back to an expired trial.
            //Helpful for testing and dev only.
            _LicenseKey = null;
            // Writing an empty string makes the next CheckLicenseKey return null through its
            // IsNullOrEmpty test.
            ZaltefenWindowsRegistry.Write(RegistryRootKeys.CurrentUser, "Software\\Zaltefen\\AirParrot 3", "KH", "");

            //Force to check Validation
            BLNeedsValidated = false;

            //This to say its a new user, and then we can see if its a new install or not
            PhonedHome = false;

            ZaltefenProgramData.StoreKey("");
        }

        //Allows admins to push down license deployment over the registry
        public static string GetMassDeploymentLicenseKey()
        {
            CLRLogger.I(TAG, "Check if key was provided via registry entry");
            // Unlike KH, this "Key" value is returned as read, with no decryption, and may come
            // from either hive.
            return ZaltefenWindowsRegistry.Read(RegistryRootKeys.Any, "Software\\Zaltefen\\AirParrot 3", "Key");
        }

        internal static void LogSettings()
        {
            // Reading each property here triggers its lazy load, so this call also fills those
            // caches. UseRoamingFolder comes from the base class.
            CLRLogger.V(TAG, "[UX] [SETTINGS] [REG] DisableAutoUpdates                    " + DisableAutoUpdates.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] [REG] LaunchAtLogin                         " + LaunchAtLogin.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] [REG] LaunchAtLoginSetInLocalMachine        " + LaunchAtLoginSetInLocalMachine.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] [REG] OpenMenuAtStartup                     " + OpenMenuAtStartup.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] [REG] SystemTrayMode                        " + SystemTrayMode.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] [REG] SystemTrayModeSetInLocalMachine       " + SystemTrayModeSetInLocalMachine.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] [REG] UseRoamingFolder                      " + UseRoamingFolder.ToString());
        }

        private static void StoreLaunchAtLogin(bool launchAtLogin)
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            string assemblyName = myAssembly.GetName().Name;

            string launchString = string.Empty;
            if (launchAtLogin)
            {
                // Turning the setting off writes an empty string rather than deleting the value;
                // CheckLaunchAtLogin reads an empty value as off.
                launchString = myAssembly.Location;
            }
            ZaltefenWindowsRegistry.Write(RegistryRootKeys.CurrentUser, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", assemblyName, launchString);

            LaunchAtLoginLoaded = false;
        }

        private static void StoreLicenseKey(string license)
        {
            // The stored text is the license, a '|', and the current UTC time in M/dd/yyyy h:mm:ss
            // tt format. CheckLicenseKey splits this same text. LastKeyCheckTimeLoaded is not
            // reset here.
            ZaltefenWindowsRegistry.Write(RegistryRootKeys.CurrentUser, "Software\\Zaltefen\\AirParrot 3", "KH", ZaltefenEncryption.EncryptString(license + "|" + DateTime.UtcNow.ToString("M/dd/yyyy h:mm:ss tt")));

            LicenseKeyLoaded = false;
        }

        private static void StoreSystemTrayMode(bool systemTrayMode)
        {
            // Registry paths are not case sensitive, so "SOFTWARE" here names the same key that
            // CheckSystemTrayMode reads as "Software".
            ZaltefenWindowsRegistry.Write(RegistryRootKeys.CurrentUser, "SOFTWARE\\Zaltefen\\AirParrot 3", "SystemTrayMode", systemTrayMode.ToString());

            SystemTrayModeLoaded = false;
        }

        internal static void StoreWebViewBrowserVersion(ZaltefenWebBrowserUtility.WebViewBrowserVersions browserVersion)
		{
            ZaltefenWebBrowserUtility.StoreWebViewBrowserVersion(Assembly.GetExecutingAssembly().ManifestModule.Name, browserVersion);

			// Clearing the flag makes the next WebViewBrowserVersion get read the stored value
			// back through CheckWebViewBrowserVersion.
			WebViewBrowserVersionLoaded = false;
		}

		#endregion Public Methods
	}
}
