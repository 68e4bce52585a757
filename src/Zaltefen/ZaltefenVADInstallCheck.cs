/*
 * Detects, installs, updates and removes a Windows virtual audio driver by querying WMI for signed
 * drivers and launching an elevated external installer. Callers set the static configuration
 * fields first (ProductName, DialogWindowOwner, PathToCabFile, PathToPSScript). Each Prompt method
 * then checks them, asks the user through a modal MessageWindow and starts the installer on a
 * worker task; install and update also raise WillInstallAudioDriverEvent before that task starts.
 * The static flags IsInstallingDriver and IsRemovingDriver carry the kind of operation from the
 * Run methods to the process Exited handler. That handler picks a failure prompt on the WPF
 * dispatcher and raises AudioDriverFinishedInstallingEvent.
 */
using Microsoft.Win32;
using ZaltefenWPFControls;
using System;
using System.Diagnostics;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Window = System.Windows.Window;

namespace Zaltefen {
    /// <summary>
    /// Signature of WillInstallAudioDriverEvent, raised on the caller's thread after the user
    /// accepts an install or update and before the installer task is started.
    /// </summary>
    public delegate void WillInstallAudioDriverCallback();
    /// <summary>
    /// Signature of CancelledDriverInstallEvent, raised from the worker task when launching the
    /// installer throws, so no Exited notification will follow.
    /// </summary>
    public delegate void CancelledDriverInstallCallback();
    /// <summary>
    /// Signature of AudioDriverFinishedInstallingEvent, raised from the Exited handler after every
    /// installer exit, whatever the exit code.
    /// </summary>
    public delegate void AudioDriverFinishedInstallingCallback();


    public class ZaltefenVADInstallCheck {
        /// <summary>
        /// Version the bundled driver is taken to be. An installed driver whose version compares
        /// lower than this, by System.Version rules, is reported as needing an update.
        /// </summary>
        private const string SQ_VAD_VERSION_CURRENT = "1.0.0.0";
        /// <summary>
        /// Builds below this are refused before the install prompt. A build read as 0 (unknown) is
        /// let through.
        /// </summary>
        private const int SQ_VAD_MIN_WINDOWS_BUILD = 19041;
        /// <summary>
        /// Installer exit code that the Exited handler maps to the unsupported-Windows prompt
        /// rather than the generic failure prompt.
        /// </summary>
        private const int INSTALLER_EXIT_INCOMPATIBLE_OS = -5;
        private static string TAG  = "AudioDriver";

        public static event WillInstallAudioDriverCallback     WillInstallAudioDriverEvent;
        public static event CancelledDriverInstallCallback     CancelledDriverInstallEvent;
        public static event AudioDriverFinishedInstallingCallback  AudioDriverFinishedInstallingEvent;

        // Held as object so that the class, and its version and build checks, load where WPF is absent.
        private static object _DialogWindowOwner    = null;
        /// <summary>
        /// The cast runs on every read; because the setter only accepts a Window, the backing
        /// object is always null or a Window.
        /// </summary>
        public static Window DialogWindowOwner { get { return (Window)_DialogWindowOwner; } set { _DialogWindowOwner = value; } }

        /// <summary>
        /// Directory, not file: the install and update paths append "/ZaltefenVAD.cab" to it.
        /// </summary>
        public static string PathToCabFile          = null;
        /// <summary>
        /// Directory holding the installer executable; every Run method appends
        /// "/ZaltefenVADInstaller.exe" to it.
        /// </summary>
        public static string PathToPSScript         = null;

        public static string ProductName                    = null;
        /// <summary>
        /// Inserted directly after the "...Administrator privileges." sentence of the default
        /// install text, so it needs its own leading space to read correctly.
        /// </summary>
        public static string CustomInstallMessageSecondaryText = null;

        /// <summary>
        /// When set, replaces the whole install prompt text, including any secondary text.
        /// </summary>
        public static string CustomInstallMessage = null;
        /// <summary>
        /// Appended to the failure and unsupported prompts as the contact for help.
        /// </summary>
        public static string SupportEmailAddress = "support@vendor.example";

        /// <summary>
        /// True from just before an installer launch until that process exits or the launch throws,
        /// so callers can tell a driver change is in progress.
        /// </summary>
        public static bool   IsModifyingDriverInstallation = false;

        /// <summary>
        /// False both when no matching driver exists and when the WMI query fails.
        /// </summary>
        public static bool IsZaltefenVADInstalled()                { return CheckINFFileInstalled("ZaltefenVAD"); }

        /// <summary>
        /// Returns null when no matching driver is found or the query fails.
        /// </summary>
        public static string GetInstalledZaltefenVADVersion()      { return CheckINFFileVersion("ZaltefenVAD"); }

        public static bool IsWindowsVersionSupported() {
            // GetWindowsBuildNumber returns 0 on any read failure, which the check below accepts.
            int buildNumber = GetWindowsBuildNumber();
            // An unknown build number is treated as supported.
            return buildNumber <= 0 || buildNumber >= SQ_VAD_MIN_WINDOWS_BUILD;
        }

        /// <summary>
        /// Reads the CurrentBuildNumber string from HKLM and parses it. A missing key or value,
        /// text that is not a number, or an exception all yield 0.
        /// </summary>
        private static int GetWindowsBuildNumber() {
            try {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion")) {
                    object value = key?.GetValue("CurrentBuildNumber");
                    int buildNumber;
                    if (value != null && int.TryParse(value.ToString(), out buildNumber))
                        return buildNumber;
                }
            } catch (Exception ex) {
                CLRLogger.E(TAG, "Failed to read Windows build number: " + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// The WMI query and the callback both run on a thread-pool thread. Callers get the result
        /// only through the callback, so UI work inside it has to be dispatched back to the UI
        /// thread.
        /// </summary>
        public static async Task CheckIfZaltefenVADNeedsUpdate(Action<bool> callback) {
            Task.Run(() => {
                bool needsToBeInstalled = _CheckIfZaltefenVADNeedsUpdate();
                callback(needsToBeInstalled);
            });
        }

        private static bool _CheckIfZaltefenVADNeedsUpdate() {
            string detectedVersion = GetInstalledZaltefenVADVersion();
            // Skip checking if Zaltefen VAD is not installed.
            if (detectedVersion == null)
                return false;

            if (CompareDriverVersion(SQ_VAD_VERSION_CURRENT, detectedVersion) > 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the four settings in a fixed order and logs only the first missing one. Every
        /// Prompt method returns silently when this fails, so nothing is shown to the user.
        /// </summary>
        private static bool CheckIfHasProperInstallationVariables() {
            if (ProductName == null) {
                CLRLogger.E(TAG, "ZaltefenVADInstallCheck.ProductName == null");
                return false;
            }

            if (DialogWindowOwner == null) {
                CLRLogger.E(TAG, "ZaltefenVADInstallCheck.DialogWindowOwner == null");
                return false;
            }

            if (PathToCabFile == null) {
                CLRLogger.E(TAG, "ZaltefenVADInstallCheck.PathToCabFile == null");
                return false;
            }

            if (PathToPSScript == null) {
                CLRLogger.E(TAG, "ZaltefenVADInstallCheck.PathToPSScript == null");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a window with an owner, so it has to run on the WPF UI thread. A false dialog
        /// result ends the update with only a log line and no event.
        /// </summary>
        public static void PromptForAudioDriverUpdate() {
            if (!CheckIfHasProperInstallationVariables())
                return;
            
            string msgBoxTitle     = ProductName + "® Driver Update Available";
            string msgBoxText      = ProductName + " needs to update your audio driver. Windows will prompt you for Administrator privileges. Would you like to install this driver update now?";

            var messageWindow = new MessageWindow(msgBoxText, msgBoxTitle, "Update Now", "Update Later");
            messageWindow.Owner = DialogWindowOwner;
            if (messageWindow.ShowDialog() == false) {
                CLRLogger.I(TAG, "Install Driver Update Later.");
                return;
            }

            WillInstallAudioDriverEvent?.Invoke();

            // Always give the install the chance on a separate thread, disrupt this thread just enough to allow the process to to run.
            Task.Run(() => {
                // The elevation request and Process.Start run off the UI thread; this method
                // returns as soon as the task is queued.
                RunUpdateAudioDriver();
            });
        }

        public static void PromptForAudioDriverInstall() {
            if (!CheckIfHasProperInstallationVariables())
                return;

            // Checked before the user is asked anything, so on an older build only the unsupported
            // prompt appears. The update and uninstall prompts make no such check.
            if (!IsWindowsVersionSupported()) {
                CLRLogger.I(TAG, "Windows build " + GetWindowsBuildNumber() + " is older than " + SQ_VAD_MIN_WINDOWS_BUILD + ", not offering the audio driver.");
                ShowWindowsVersionUnsupportedPrompt();
                return;
            }
            
            string msgBoxTitle     = ProductName + "® Audio Driver Not Found";
            // With ProductName "P" and no secondary or custom text this reads "P needs to install
            // a driver to use P as a speaker. Window's will prompt you for Administrator
            // privileges. Would you like to install this driver now?".
            string msgBoxText      = ProductName + " needs to install a driver to use " + ProductName + " as a speaker. Window's will prompt you for Administrator privileges." + 
                                    (CustomInstallMessageSecondaryText == null ? "":CustomInstallMessageSecondaryText) + " Would you like to install this driver now?";

            if (CustomInstallMessage != null)
                msgBoxText = CustomInstallMessage;

            var messageWindow = new MessageWindow(msgBoxText, msgBoxTitle, "Yes", "No");
            messageWindow.Owner = DialogWindowOwner;
            if (messageWindow.ShowDialog() == false) {
                CLRLogger.I(TAG, "Install Driver Later.");
                return;
            }

            WillInstallAudioDriverEvent?.Invoke();

            // Always give the install the chance on a separate thread, disrupt this thread just enough to allow the process to to run.
            Task.Run(() => {
                RunInstallAudioDriver();
            });
        }

        /// <summary>
        /// Unlike install and update, removal raises no WillInstallAudioDriverEvent, and its dialog
        /// has an empty title.
        /// </summary>
        public static void PromptForAudioDriverUnInstall() {
            if (!CheckIfHasProperInstallationVariables())
                return;

            string msgBoxTitle      = "";
            string msgBoxText       = "Are you sure you want to uninstall " + ProductName + "® Audio Driver?";

            var messageWindow = new MessageWindow(msgBoxText, msgBoxTitle, "Ok", "Cancel");
            messageWindow.Owner = DialogWindowOwner;
            if (messageWindow.ShowDialog() == false) {
                CLRLogger.I(TAG, "Cancel Uninstall Driver.");
                return;
            }

            // Always give the install the chance on a separate thread, disrupt this thread just enough to allow the process to to run.
            Task.Run(() => {
                RunUnInstallAudioDriver();
            });
        }

        /// <summary>
        /// Set by the Run methods and cleared on success, on a launch exception, or when a failure
        /// or unsupported prompt is shown. The Exited handler reads them to decide whether and how
        /// to report a failure.
        /// </summary>
        private static bool IsInstallingDriver = false;
        private static bool IsRemovingDriver = false;
        /// <summary>
        /// Does nothing when both flags are already clear. If both are set, the installation
        /// wording wins.
        /// </summary>
        private static void ShowInstallationFailedPrompt() {
            if (!IsInstallingDriver && !IsRemovingDriver)
                return;

            // For an install this yields "<ProductName>® Driver Installation Failed" and "...was
            // not able to be installed"; for removal, "Removal" and "removed".
            string failedString          = IsInstallingDriver ? "Installation" : "Removal";
            string didNotString          = IsInstallingDriver ? "installed" : "removed";

            string msgBoxTitle           = ProductName + "® Driver "+ failedString + " Failed";
            string msgBoxText            = "The " + ProductName + " driver was not able to be " + didNotString + ". Please contact " + SupportEmailAddress + " for assistance.";

            // Both flags are reset before the modal ShowDialog, so the state is clean even while
            // the dialog blocks this thread.
            IsInstallingDriver = false;
            IsRemovingDriver = false;
            MessageWindow messageWindow = new MessageWindow(msgBoxText, msgBoxTitle);
			messageWindow.Owner = DialogWindowOwner;
			_ = messageWindow.ShowDialog();
        }

        private static void ShowWindowsVersionUnsupportedPrompt() {
            // Clearing the flags here lets the same prompt serve both the pre-install build check
            // and the exit-code path in the Exited handler.
            IsInstallingDriver  = false;
            IsRemovingDriver    = false;

            string msgBoxTitle  = ProductName + "® Audio Driver Not Supported";
            string msgBoxText   = "The " + ProductName + " audio driver isn't compatible with this version of Windows. It requires Windows 10 version 2004 or later. Please install the latest Windows updates and try again, or contact " + SupportEmailAddress + " for assistance.";

            MessageWindow messageWindow = new MessageWindow(msgBoxText, msgBoxTitle);
			messageWindow.Owner = DialogWindowOwner;
			_ = messageWindow.ShowDialog();
        }

        // --------------------------------------------------
        // Installer Methods
        // --------------------------------------------------

        private static void RunUpdateAudioDriver() {
            CLRLogger.I(TAG, "Update Audio Driver.");
            // Update counts as installing, so a failed update is worded as a failed installation.
            IsInstallingDriver = true;

            IsModifyingDriverInstallation = true;
            try {
                // Produces, for example, "<PathToPSScript>/ZaltefenVADInstaller.exe"; separators
                // already present in the directory are kept as they are.
                string installerPath = PathToPSScript + "/ZaltefenVADInstaller.exe";
                string cabPath    = PathToCabFile + "/ZaltefenVAD.cab";
                // The cab path is quoted so it survives spaces, giving for example: update "<cab
                // dir>/ZaltefenVAD.cab".
                string arguments  = "update \"" + cabPath + "\"";

                // The "runas" verb with UseShellExecute true asks Windows for elevation through
                // UAC, and shell execution needs output redirection off. If the user declines UAC,
                // Process.Start throws, and the catch below turns that into
                // CancelledDriverInstallEvent.
                Process installerProcess = Process.Start(new ProcessStartInfo {
                    Verb = "runas",
                    LoadUserProfile = false,
                    FileName = installerPath,
                    Arguments = arguments,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });

                // Exited is only raised when EnableRaisingEvents is true; the shared handler then
                // finishes the operation.
                installerProcess.EnableRaisingEvents = true;
                installerProcess.Exited += InstallerProcess_Exited;
            } catch (Exception ex) {
                // No Exited notification will arrive after a failed launch, so both flags are
                // reset here instead.
                IsInstallingDriver = false;
                IsModifyingDriverInstallation = false;

                CLRLogger.E(TAG, "Error occurred attempting to update audio driver: " + ex.Message);
                CancelledDriverInstallEvent?.Invoke();
            }
        }

        private static void RunInstallAudioDriver() {
            CLRLogger.I(TAG, "Install Audio Driver.");
            IsInstallingDriver = true;

            IsModifyingDriverInstallation = true;
            try {
                string installerPath = PathToPSScript + "/ZaltefenVADInstaller.exe";
                string cabPath = PathToCabFile + "/ZaltefenVAD.cab";
                // Same launch as the update path; only the verb passed to the installer differs.
                string arguments = "install \"" + cabPath + "\"";

                Process installerProcess = Process.Start(new ProcessStartInfo {
                    Verb = "runas",
                    LoadUserProfile = false,
                    FileName = installerPath,
                    Arguments = arguments,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });

                installerProcess.EnableRaisingEvents = true;
                installerProcess.Exited += InstallerProcess_Exited;
            } catch (Exception ex) {
                IsInstallingDriver = false;
                IsModifyingDriverInstallation = false;

                CLRLogger.E(TAG, "Error occurred attempting to uninstall audio driver: " + ex.Message);
                CancelledDriverInstallEvent?.Invoke();
            }
        }

        private static void RunUnInstallAudioDriver() {
            CLRLogger.I(TAG, "Uninstall Audio Driver.");
            // The removing flag makes a failed exit show the "Removal Failed" wording.
            IsRemovingDriver = true;

            IsModifyingDriverInstallation = true;
            try {
                string installerPath = PathToPSScript + "/ZaltefenVADInstaller.exe";
                // Removal passes no cab path, so PathToCabFile is not used on this path, though
                // the Prompt check still requires it.
                string arguments = "remove";

                Process installerProcess = Process.Start(new ProcessStartInfo {
                    Verb = "runas",
                    LoadUserProfile = false,
                    FileName = installerPath,
                    Arguments = arguments,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false,
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });

                installerProcess.EnableRaisingEvents = true;
                installerProcess.Exited += InstallerProcess_Exited;
            } catch (Exception ex) {
                IsRemovingDriver = false;
                IsModifyingDriverInstallation = false;

                CLRLogger.E(TAG, "Error occurred attempting to uninstall audio driver: " + ex.Message);
                CancelledDriverInstallEvent?.Invoke();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, which is why the prompts are marshalled to
        /// Application.Current's dispatcher. BeginInvoke does not wait, so
        /// AudioDriverFinishedInstallingEvent normally fires before any failure prompt is on
        /// screen.
        /// </summary>
        private static void InstallerProcess_Exited(object sender, EventArgs e) {
            Process process = (Process)sender;
            int     result = process.ExitCode;

            CLRLogger.I(TAG, "Installer Process Exited with code: " + result);
            IsModifyingDriverInstallation = false;

            // Show installation failed if installer didn't succeed.
            if (result != 0) {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                    // The flags are checked again inside the queued action, because another path
                    // may have cleared them before it runs.
                    if (IsRemovingDriver || IsInstallingDriver) {
                        // Exit code -5 gets the unsupported-Windows prompt; any other nonzero code
                        // gets the generic failure prompt.
                        if (result == INSTALLER_EXIT_INCOMPATIBLE_OS) {
                            ShowWindowsVersionUnsupportedPrompt();
                            return;
                        }
                        ShowInstallationFailedPrompt();
                    }
                }));
            }
            else {
                // Exit code 0 counts as success and only resets the flags; no success dialog is
                // shown.
                IsInstallingDriver = false;
                IsRemovingDriver = false;
            }

            AudioDriverFinishedInstallingEvent?.Invoke();
        }

        // --------------------------------------------------
        // INF File Methods
        // --------------------------------------------------

        public static bool CheckINFFileInstalled(string infFileName) {
            try {
				// Connects to the local machine's root\cimv2 WMI namespace, where
				// Win32_PnPSignedDriver lives.
				ManagementScope scope = new ManagementScope("\\\\.\\root\\cimv2");
				scope.Connect();

				// Only drivers whose provider name contains "Zaltefen" are examined. The name
				// argument is then matched case-insensitively as a substring of the INF, driver or
				// hardware ID, so "ZaltefenVAD" also matches "zaltefenvad".
				ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_PnPSignedDriver WHERE DriverProviderName LIKE '%Zaltefen%'");
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

				foreach (ManagementObject obj in searcher.Get()) {
                    string inf              = obj["InfName"]?.ToString();
					string deviceName       = obj["DriverName"]?.ToString();
					string hardwareId       = obj["HardWareID"]?.ToString();

					if ((inf != null && inf.ToLower().Contains(infFileName.ToLower())) ||
						(deviceName != null && deviceName.ToLower().Contains(infFileName.ToLower())) ||
						(hardwareId != null && hardwareId.ToLower().Contains(infFileName.ToLower()))) {
						return true;
					}
				}
			} catch (Exception ex) {
				// Any WMI failure is written to the console and reported as not installed.
				Console.WriteLine($"An error occurred: {ex.Message}");
			}

			return false;
		}

        /// <summary>
        /// Uses the same query and matching as CheckINFFileInstalled, but returns the DriverVersion
        /// string of the first matching driver. When several drivers match, WMI's enumeration order
        /// decides which one is returned.
        /// </summary>
        public static string CheckINFFileVersion(string infFileName) {
            try {
				ManagementScope scope = new ManagementScope("\\\\.\\root\\cimv2");
				scope.Connect();

				ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_PnPSignedDriver WHERE DriverProviderName LIKE '%Zaltefen%'");
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

				foreach (ManagementObject obj in searcher.Get()) {
					string inf = obj["InfName"]?.ToString();
					string deviceName = obj["DriverName"]?.ToString();
					string hardwareId = obj["HardWareID"]?.ToString();
					string version = obj["DriverVersion"].ToString();

					if ((inf != null && inf.ToLower().Contains(infFileName.ToLower())) ||
						(deviceName != null && deviceName.ToLower().Contains(infFileName.ToLower())) ||
						(hardwareId != null && hardwareId.ToLower().Contains(infFileName.ToLower()))) {
						return version;
					}
				}
			} catch (Exception ex) {
                Console.WriteLine($"An error occurred: {ex.Message}");
			}

			return null;
		}

        /// <summary>
        /// Compares two INF driver versions. 
        /// Format: 12/12/1980,10.0.2600.0
        /// </summary>
        /// <param name="driverVer1">Driver Version 1</param>
        /// <param name="driverVer2">Driver Version 2</param>
        public static int CompareInfDriverVer(string driverVer1, string driverVer2) {
            // Each argument is split at the comma into a date part and a version part. The date
            // must be exactly two-digit month, two-digit day and four-digit year. Dates are
            // compared first, and versions only break ties, so an earlier date gives a negative
            // result even when its version is higher.
            string[] parts1 = driverVer1.Split(',');
            string[] parts2 = driverVer2.Split(',');

            DateTime date1 = DateTime.ParseExact(parts1[0], "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            DateTime date2 = DateTime.ParseExact(parts2[0], "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);

            int dateComparison = DateTime.Compare(date1, date2);
            if (dateComparison != 0) {
                return dateComparison;
            }

            Version version1 = new Version(parts1[1]);
            Version version2 = new Version(parts2[1]);

            return version1.CompareTo(version2);
        }

        /// <summary>
        /// Compares two version strings.
        /// </summary>
        /// <param name="driverVer1">First version.</param>
        /// <param name="driverVer2">Second version.</param>
        /// <returns>A positive number if driverVer1 is greater than driverVer2.
        /// A negative number if driverVer1 is less than driverVer2.
        /// Zero if they are the same.</returns>
        public static int CompareDriverVersion(string driverVer1, string driverVer2) {
            Version version1 = new Version(driverVer1);
            Version version2 = new Version(driverVer2);

            return version1.CompareTo(version2);
        }

        /// <summary>
        /// Writes results to the console only. The expected lines are older (earlier date), newer
        /// (same date, higher version), same, older, newer.
        /// </summary>
        public static void DriverVersionCompareTests() {
            string ver1 = "03/07/2025,11.57.17.779";
            string ver2 = "03/15/2025,1.0.0.0";
            TestCompareVersionsDateAndVer(ver1, ver2);

            ver1 = "03/15/2025,11.57.17.779";
            ver2 = "03/15/2025,1.0.0.0";
            TestCompareVersionsDateAndVer(ver1, ver2);

            ver1 = SQ_VAD_VERSION_CURRENT;
            ver2 = SQ_VAD_VERSION_CURRENT;
            TestCompareVersions(ver1, ver2);

            ver1 = SQ_VAD_VERSION_CURRENT;
            ver2 = "1.0.0.1";
            TestCompareVersions(ver1, ver2);

            ver1 = "1.3.0.0";
            ver2 = SQ_VAD_VERSION_CURRENT;
            TestCompareVersions(ver1, ver2);
        }

        /// <summary>
        /// Prints older, newer or same from the sign of CompareInfDriverVer.
        /// </summary>
        public static void TestCompareVersionsDateAndVer(string ver1, string ver2) {
            int result = CompareInfDriverVer(ver1, ver2);
            if (result < 0) {
                Console.WriteLine("driverVer1 (" + ver1 + ") is older than driverVer2 (" + ver2 + ").");
            } else if (result > 0) {
                Console.WriteLine("driverVer1 (" + ver1 + ") is newer than driverVer2 (" + ver2 + ").");
            } else {
                Console.WriteLine("driverVer1 (" + ver1 + ") is the same as driverVer2 (" + ver2 + ").");
            }
        }

        /// <summary>
        /// Prints older, newer or same from the sign of CompareDriverVersion.
        /// </summary>
        public static void TestCompareVersions(string ver1, string ver2) {
            int result = CompareDriverVersion(ver1, ver2);
            if (result < 0) {
                Console.WriteLine("driverVer1 (" + ver1 + ") is older than driverVer2 (" + ver2 + ").");
            } else if (result > 0) {
                Console.WriteLine("driverVer1 (" + ver1 + ") is newer than driverVer2 (" + ver2 + ").");
            } else {
                Console.WriteLine("driverVer1 (" + ver1 + ") is the same as driverVer2 (" + ver2 + ").");
            }
        }
    }
}
