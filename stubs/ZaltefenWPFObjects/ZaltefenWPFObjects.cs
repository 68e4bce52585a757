// Stand-in for the outside ZaltefenWPFObjects library: settings bases, registry, parsing,
// environment, logging, program data, conversion, encryption and window helpers that the program
// calls. Each member does its work for real on this machine.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace ZaltefenWPFObjects
{
    public class ZaltefenSettings
    {
        public static string AppName;
        public static bool UseAppDataRoamingFolder;
        protected static bool SettingsLoaded;
    }

    public class ZaltefenConfigSettings
    {
        /// <summary>A missing or unparsable value gives false.</summary>
        protected static bool GetConfigValueAsBool(NameValueCollection settings, string key)
        {
            bool value;
            return ZaltefenWPFExtendedFunctionality.TryParseBool(settings?.Get(key), out value) && value;
        }

        /// <summary>A missing or unparsable value gives NaN.</summary>
        protected static double GetConfigValueAsDouble(NameValueCollection settings, string key)
        {
            double value;
            return ZaltefenWPFExtendedFunctionality.TryParseDouble(settings?.Get(key), out value) ? value : double.NaN;
        }

        /// <summary>A missing value gives null.</summary>
        protected static string GetConfigValueAsString(NameValueCollection settings, string key)
        {
            return settings?.Get(key);
        }
    }

    public class ZaltefenWindowsRegistry
    {
        public enum RegistryRootKeys { Any, CurrentUser, LocalMachine, NotFound }

        /// <summary>Whether the app keeps its data in the roaming profile folder.</summary>
        public static bool UseRoamingFolder
        {
            get
            {
                bool value;
                return ZaltefenWPFExtendedFunctionality.TryParseBool(Read(RegistryRootKeys.Any, "Software\\Zaltefen\\" + ZaltefenSettings.AppName, "UseRoamingFolder"), out value) && value;
            }
        }

        public static string Read(RegistryRootKeys root, string subKey, string name)
        {
            RegistryRootKeys foundIn;
            return Read(root, subKey, name, out foundIn);
        }

        /// <summary>
        /// Any reads LocalMachine first, then CurrentUser, so a machine-wide value wins.
        /// foundIn names the hive the value came from, or NotFound.
        /// </summary>
        public static string Read(RegistryRootKeys root, string subKey, string name, out RegistryRootKeys foundIn)
        {
            foreach (RegistryRootKeys hive in new[] { RegistryRootKeys.LocalMachine, RegistryRootKeys.CurrentUser })
            {
                if (root != RegistryRootKeys.Any && root != hive)
                    continue;
                try
                {
                    using (RegistryKey key = HiveKey(hive).OpenSubKey(subKey))
                    {
                        object value = key?.GetValue(name);
                        if (value != null)
                        {
                            foundIn = hive;
                            return value.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ZaltefenCommonLogger.WriteLine("[REG] Unable to read " + subKey + "\\" + name + ": " + ex.Message);
                }
            }
            foundIn = RegistryRootKeys.NotFound;
            return null;
        }

        public static bool Write(RegistryRootKeys root, string subKey, string name, string value)
        {
            try
            {
                using (RegistryKey key = HiveKey(root == RegistryRootKeys.LocalMachine ? root : RegistryRootKeys.CurrentUser).CreateSubKey(subKey))
                {
                    key.SetValue(name, value ?? "");
                }
                return true;
            }
            catch (Exception ex)
            {
                ZaltefenCommonLogger.WriteLine("[REG] Unable to write " + subKey + "\\" + name + ": " + ex.Message);
                return false;
            }
        }

        private static RegistryKey HiveKey(RegistryRootKeys hive)
        {
            return hive == RegistryRootKeys.LocalMachine ? Registry.LocalMachine : Registry.CurrentUser;
        }
    }

    public static class ZaltefenWPFExtendedFunctionality
    {
        public static bool TryParseBool(string s, out bool result)
        {
            return bool.TryParse(s?.Trim(), out result);
        }

        /// <summary>On failure the result is the fallback and false is returned.</summary>
        public static bool TryParseBool(string s, bool fallback, out bool result)
        {
            if (TryParseBool(s, out result))
                return true;
            result = fallback;
            return false;
        }

        public static bool TryParseInt(string s, int fallback, out int result)
        {
            if (int.TryParse(s?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return true;
            result = fallback;
            return false;
        }

        public static bool TryParseDouble(string s, out double result)
        {
            return double.TryParse(s?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result)
                || double.TryParse(s?.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out result);
        }

        /// <summary>Reads invariant-culture dates (as ZaltefenConversion writes them), then the current culture's.</summary>
        public static bool TryParseDateTime(string s, out DateTime? result)
        {
            DateTime value;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out value)
                || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
            {
                result = value;
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>Makes null and embedded null characters visible in log lines.</summary>
        public static string FormatStringToOutputNulls(string s)
        {
            return s == null ? "(null)" : s.Replace("\0", "\\0");
        }

        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                    yield return (T)child;
                foreach (T descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }
    }

    public static class ZaltefenWindowsEnvironment
    {
        // Held as object so that this class loads where WPF is absent.
        private static object _AppCurrent;
        public static Application AppCurrent { get { return (Application)_AppCurrent; } set { _AppCurrent = value; } }
        public static string AppGuid;
        public static string AppName;
        public static string AppVersion;
        public static bool LogStartup;
        private static Mutex InstanceMutex;

        public static bool Is64BitOs { get { return Environment.Is64BitOperatingSystem; } }

        internal static string StartupLogPath { get { return Path.Combine(GetDefaultOutputFileDirectory(false), "Startup.log"); } }

        public static void ClearStartupLog()
        {
            if (File.Exists(StartupLogPath))
                File.Delete(StartupLogPath);
        }

        /// <summary>True when another copy of the app already holds the app's named mutex.</summary>
        public static bool CheckForOtherOpenInstances()
        {
            bool createdNew;
            InstanceMutex = new Mutex(true, "Local\\" + (AppGuid ?? AppName), out createdNew);
            return !createdNew;
        }

        /// <summary>The app's data folder under the roaming or local profile, created when missing.</summary>
        public static string GetDefaultOutputFileDirectory(bool roaming)
        {
            string root = Environment.GetFolderPath(roaming ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData);
            string dir = Path.Combine(root, "Zaltefen", AppName ?? ZaltefenSettings.AppName ?? "");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public abstract class ZaltefenCommonLogger
    {
        public enum ZaltefenCommonLoggingLevel { DEBUG, VERBOSE, I, V }

        public static ZaltefenCommonLogger LoggingInstance;

        public abstract void Log(string logline, ZaltefenCommonLoggingLevel level);

        public static void WriteLine(string line)
        {
            WriteLine(line, ZaltefenCommonLoggingLevel.I);
        }

        /// <summary>Hands the line to the attached logger, and to the startup log while LogStartup is on.</summary>
        public static void WriteLine(string line, ZaltefenCommonLoggingLevel level)
        {
            LoggingInstance?.Log(line, level);
            if (ZaltefenWindowsEnvironment.LogStartup)
                File.AppendAllText(ZaltefenWindowsEnvironment.StartupLogPath, DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
        }
    }

    /// <summary>Machine-wide program data (trial start, licence key), one file per value.</summary>
    public class ZaltefenProgramData
    {
        public static string GetTrialStart() { return ReadValue("TrialStart"); }

        public static void StoreTrialStart(string trialStart) { StoreValue("TrialStart", trialStart); }

        public static void StoreKey(string key) { StoreValue("Key", key); }

        private static string ValuePath(string name)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zaltefen", ZaltefenSettings.AppName ?? "");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        private static string ReadValue(string name)
        {
            string path = ValuePath(name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private static void StoreValue(string name, string value)
        {
            File.WriteAllText(ValuePath(name), value ?? "");
        }
    }

    public static class ZaltefenConversion
    {
        public static string ConvertDateTimeToString(DateTime dateTime)
        {
            return dateTime.ToString("s", CultureInfo.InvariantCulture);
        }

        /// <summary>Unescapes DNS-SD names: "\032" is a decimal character code, "\." a literal character.</summary>
        public static string ConvertSpecialChars(string s)
        {
            if (s == null)
                return null;
            return Regex.Replace(s, @"\\(\d{3}|.)", m => m.Groups[1].Value.Length == 3 ? ((char)int.Parse(m.Groups[1].Value)).ToString() : m.Groups[1].Value);
        }
    }

    public static class ZaltefenEncryption
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("Zaltefen.Salt");

        /// <summary>AES encryption; the IV leads the Base64 output.</summary>
        public static string EncryptString(string plainText)
        {
            using (Aes aes = CreateAes())
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText ?? "");
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                byte[] output = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(output, 0);
                cipher.CopyTo(output, aes.IV.Length);
                return Convert.ToBase64String(output);
            }
        }

        /// <summary>Gives an empty string for data that was not made by EncryptString.</summary>
        public static string DecryptString(string cipherText)
        {
            try
            {
                byte[] input = Convert.FromBase64String(cipherText);
                using (Aes aes = CreateAes())
                {
                    byte[] iv = new byte[16];
                    Array.Copy(input, iv, 16);
                    aes.IV = iv;
                    return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(input, 16, input.Length - 16));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string EncodeToBase64(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? ""));
        }

        /// <summary>Gives an empty string for text that is not Base64.</summary>
        public static string DecodeFromBase64(string s)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(s));
            }
            catch (FormatException)
            {
                return "";
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes("Zaltefen.Key", Salt, 1000))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }
    }

    public static class ZaltefenWebBrowserUtility
    {
        /// <summary>Values are the browser-emulation codes of the WebBrowser control.</summary>
        public enum WebViewBrowserVersions { IE7 = 7000, IE8 = 8000, IE9 = 9000, IE10 = 10000, IE11 = 11000 }

        private const string EMULATIONKEY = "Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";

        /// <summary>Without a stored value the control emulates IE7.</summary>
        public static WebViewBrowserVersions CheckWebViewBrowserVersion(string exeName)
        {
            int code;
            if (ZaltefenWPFExtendedFunctionality.TryParseInt(ZaltefenWindowsRegistry.Read(ZaltefenWindowsRegistry.RegistryRootKeys.CurrentUser, EMULATIONKEY, exeName), 0, out code)
                && Enum.IsDefined(typeof(WebViewBrowserVersions), code))
            {
                return (WebViewBrowserVersions)code;
            }
            return WebViewBrowserVersions.IE7;
        }

        public static void StoreWebViewBrowserVersion(string exeName, WebViewBrowserVersions version)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(EMULATIONKEY))
            {
                key.SetValue(exeName, (int)version, RegistryValueKind.DWord);
            }
        }
    }

    public static class ZaltefenImageTools
    {
        public static ImageSource GetImageFromUrl(string url)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(url, UriKind.RelativeOrAbsolute);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            return image;
        }
    }

    public static class ZaltefenWindowsSystemFunctions
    {
        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);
        [DllImport("user32.dll")] private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount);
        [DllImport("user32.dll")] private static extern bool PostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);

        /// <summary>
        /// Top-level windows of this process whose title matches (contains it when partialMatch),
        /// or null when there is none.
        /// </summary>
        public static Dictionary<IntPtr, string> GetAppWindowHwndsByTitle(string title, bool partialMatch)
        {
            uint ownProcess = (uint)System.Diagnostics.Process.GetCurrentProcess().Id;
            Dictionary<IntPtr, string> windows = new Dictionary<IntPtr, string>();
            EnumWindows((hwnd, lParam) =>
            {
                uint processId;
                GetWindowThreadProcessId(hwnd, out processId);
                string text = GetWindowTitle(hwnd);
                if (processId == ownProcess && (partialMatch ? text.Contains(title) : text == title))
                    windows[hwnd] = text;
                return true;
            }, IntPtr.Zero);
            return windows.Count == 0 ? null : windows;
        }

        public static void CloseWindowWithHwnd(IntPtr hwnd)
        {
            const uint WM_CLOSE = 0x0010;
            PostMessage(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }

        private static string GetWindowTitle(IntPtr hwnd)
        {
            StringBuilder text = new StringBuilder(256);
            GetWindowText(hwnd, text, text.Capacity);
            return text.ToString();
        }
    }

    public static class Win32
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_LAYERED = 0x00080000;
        [DllImport("user32.dll")] private static extern int GetWindowLong(IntPtr hwnd, int index);
        [DllImport("user32.dll")] private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        /// <summary>Lets mouse input pass through the window to what lies beneath.</summary>
        public static void SetWindowExTransparent(nint hwnd)
        {
            SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_TRANSPARENT | WS_EX_LAYERED);
        }
    }
}
