// Stand-in for the native mirroring engine. It does not capture or stream: it stands in for
// receivers by reporting two (one mirroring receiver, one that asks for a passcode), and for an
// AirParrot Remote that asks to pair. Everything else is done for real: the key-value stores,
// recents, paired remotes and the quick connect code are kept on disk in the app's data folder,
// and the running applications come from the processes and their windows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using Zaltefen;
using ZaltefenWPFObjects;

namespace AirParrotNative
{
    public enum ConnectResult { Connected, PasswordNeeded, Failed }

    public class AirParrotNative
    {
        private const string TAG = "Engine";
        private const int MAXRECENTS = 10;

        private readonly KeyValueStore SettingsStore = new KeyValueStore("Settings.kv");
        private readonly KeyValueStore SourceStore = new KeyValueStore("Source.kv");
        private readonly KeyValueStore EngineStore = new KeyValueStore("Engine.kv");
        private readonly Random Random = new Random();

        private readonly List<SQMDNSService> ConnectedServices = new List<SQMDNSService>();
        private readonly Dictionary<SQMDNSService, float> Volumes = new Dictionary<SQMDNSService, float>();
        private readonly Dictionary<SQMDNSService, double> Underscans = new Dictionary<SQMDNSService, double>();
        private readonly Dictionary<SQMDNSService, string> ReceiverPasscodes = new Dictionary<SQMDNSService, string>();
        private readonly Dictionary<int, string> PendingRemoteCodes = new Dictionary<int, string>();

        private string SourceType;
        private string SourceTarget;
        private string CaptureArea;
        private bool PRD;

        public event Action<SQMDNSService> ServiceFound;
        /// <summary>Never raised here: the stand-in's receivers stay found.</summary>
        public event Action<SQMDNSService> ServiceLost;
        public event Action<SQMDNSService> DeviceConnected;
        public event Action<SQMDNSService> DeviceDisconnected;
        /// <summary>A remote's name and id.</summary>
        public event Action<string, int> RemotePairingRequested;

        #region Key-value stores
        /// <summary>sourceStore picks the second store, which holds the selected source.</summary>
        public string GetKVStoreValue(string key, bool sourceStore)
        {
            return (sourceStore ? SourceStore : SettingsStore).Get(key);
        }

        public void SetValueInKVStore(string key, string value, bool sourceStore)
        {
            (sourceStore ? SourceStore : SettingsStore).Set(key, value);
        }
        #endregion

        #region Settings and licence
        public void ApplySettings(int maxFrameRate, bool force720p, string subtitles, bool showMouseCursor, bool useClassicDesktopCapture, string preferredLanguage, LogLevel loggingLevel)
        {
            CLRLogger.LoggingLevel = loggingLevel;
            CLRLogger.I(TAG, "Settings: " + maxFrameRate + " fps, 720p " + force720p + ", subtitles " + subtitles + ", cursor " + showMouseCursor + ", classic capture " + useClassicDesktopCapture + ", language " + preferredLanguage + ", logging " + loggingLevel);
        }

        public void SetPRD(bool prd)
        {
            PRD = prd;
            CLRLogger.I(TAG, "Registered: " + PRD);
        }

        /// <summary>The engine's key check; this stand-in accepts no key.</summary>
        public bool ValidateLicenseKey(string key)
        {
            return false;
        }
        #endregion

        #region Discovery and connections
        public void StartDiscovery()
        {
            CLRLogger.I(TAG, "Discovery started");
            ServiceFound?.Invoke(new SQMDNSService { Name = "Living Room", IsAirPlayMirroring = true, DeviceType = SQMDNSServiceDeviceType.SQMDNSServiceDeviceTypeAirPlay });
            ServiceFound?.Invoke(new SQMDNSService { Name = "Meeting Room", HasPin = true, DeviceType = SQMDNSServiceDeviceType.SQMDNSServiceDeviceTypeChromecast });
            if (IsRemoteEnabled() && GetPairedRemotes().Count == 0)
                RequestRemotePairing("AirParrot Remote");
        }

        /// <summary>
        /// A receiver with a pin shows a passcode on its screen (here, in the log) and needs it as
        /// the password.
        /// </summary>
        public ConnectResult ConnectToDevice(SQMDNSService service, string password)
        {
            if (service == null || SourceType == null)
                return ConnectResult.Failed;
            if (service.HasPin)
            {
                if (!ReceiverPasscodes.ContainsKey(service))
                {
                    ReceiverPasscodes[service] = Random.Next(1000, 10000).ToString();
                    CLRLogger.Always(TAG, service.Name + " shows passcode " + ReceiverPasscodes[service]);
                }
                if (password != ReceiverPasscodes[service])
                    return ConnectResult.PasswordNeeded;
                ReceiverPasscodes.Remove(service);
            }
            if (!ConnectedServices.Contains(service))
                ConnectedServices.Add(service);
            AddRecent("RecentDestinations", service.Name);
            CLRLogger.I(TAG, "Mirroring " + SourceType + " " + SourceTarget + " to " + service.Name);
            DeviceConnected?.Invoke(service);
            return ConnectResult.Connected;
        }

        public void DisconnectFromDevice(SQMDNSService service)
        {
            if (ConnectedServices.Remove(service))
            {
                CLRLogger.I(TAG, "Disconnected from " + service.Name);
                DeviceDisconnected?.Invoke(service);
            }
        }

        public void DisconnectFromAllDevices()
        {
            foreach (SQMDNSService service in ConnectedServices.ToList())
                DisconnectFromDevice(service);
        }

        public List<string> GetRecentDestinations()
        {
            return GetRecents("RecentDestinations");
        }

        public void ClearRecentDestinations()
        {
            EngineStore.Set("RecentDestinations", null);
        }

        public float GetVolumeLevelForDevice(SQMDNSService service)
        {
            float volume;
            return Volumes.TryGetValue(service, out volume) ? volume : 0f;
        }

        public void SetVolumeLevelForDevice(float volume, SQMDNSService service)
        {
            Volumes[service] = volume;
        }

        public double GetUnderscan(SQMDNSService service)
        {
            double underscan;
            return Underscans.TryGetValue(service, out underscan) ? underscan : 0;
        }

        public void SetUnderscan(SQMDNSService service, double underscan)
        {
            Underscans[service] = underscan;
        }
        #endregion

        #region Sources
        /// <summary>
        /// sourceType is DISPLAY, EXTENDEDDESKTOP, APP, AUDIOONLY or MEDIA; target is the display
        /// index, window handle or media file path. Connected receivers switch to it.
        /// </summary>
        public void SetSource(string sourceType, string target)
        {
            SourceType = sourceType;
            SourceTarget = target;
            CLRLogger.I(TAG, "Source " + sourceType + " " + target + (ConnectedServices.Count > 0 ? ", now mirrored to " + string.Join(", ", ConnectedServices.Select(s => s.Name)) : ""));
        }

        public void SetCaptureArea(double left, double top, double width, double height)
        {
            CaptureArea = left + "," + top + " " + width + "x" + height;
            CLRLogger.I(TAG, "Capture area " + CaptureArea);
        }

        public void ClearCaptureArea()
        {
            CaptureArea = null;
            CLRLogger.I(TAG, "Capture area cleared");
        }

        /// <summary>Applications with visible, titled windows; an application with several windows lists them as Children.</summary>
        public List<APApplication> GetApplications()
        {
            List<APApplication> applications = new List<APApplication>();
            int ownProcessId = Process.GetCurrentProcess().Id;
            foreach (IGrouping<uint, IntPtr> windows in GetVisibleWindows().GroupBy(w => w.Value, w => w.Key))
            {
                try
                {
                    Process process = Process.GetProcessById((int)windows.Key);
                    if (process.Id == ownProcessId)
                        continue;
                    APApplication app = new APApplication { Name = process.ProcessName, ProcessID = process.Id, HwndPointer = windows.First(), WindowName = GetWindowTitle(windows.First()) };
                    try
                    {
                        app.IconPointer = Icon.ExtractAssociatedIcon(process.MainModule.FileName).Handle;
                    }
                    catch (Exception)
                    {
                    }
                    if (windows.Count() > 1)
                        app.Children = windows.Select(hwnd => new APApplication { Name = app.Name, ProcessID = app.ProcessID, HwndPointer = hwnd, WindowName = GetWindowTitle(hwnd) }).ToList();
                    applications.Add(app);
                }
                catch (Exception)
                {
                    // The process ended while being read.
                }
            }
            return applications.OrderBy(a => a.Name).ToList();
        }

        public List<FileInfo> GetRecentMediaFiles()
        {
            return GetRecents("RecentMediaFiles").Select(path => new FileInfo(path)).ToList();
        }

        public void AddRecentMediaFile(string path)
        {
            AddRecent("RecentMediaFiles", path);
        }

        public void ClearRecentMediaFiles()
        {
            EngineStore.Set("RecentMediaFiles", null);
        }
        #endregion

        #region Audio driver
        /// <summary>The device id of the app's virtual audio device, or null when its driver is not installed.</summary>
        public string GetZaltefenVADDeviceId()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_SoundDevice WHERE Name LIKE '%Zaltefen%'"))
                {
                    foreach (ManagementObject device in searcher.Get())
                        return device["DeviceID"]?.ToString();
                }
            }
            catch (Exception ex)
            {
                CLRLogger.W(TAG, "Unable to look for the audio driver: " + ex.Message);
            }
            return null;
        }
        #endregion

        #region AirParrot Remote
        public string GetQuickConnectCode()
        {
            if (EngineStore.Get("QuickConnectCode") == null)
                EngineStore.Set("QuickConnectCode", Random.Next(100000, 1000000).ToString());
            return EngineStore.Get("QuickConnectCode");
        }

        public bool IsRemoteEnabled()
        {
            return EngineStore.Get("RemoteEnabled") != false.ToString();
        }

        public void SetRemoteEnabled(bool enabled)
        {
            EngineStore.Set("RemoteEnabled", enabled.ToString());
        }

        /// <summary>A remote asks to pair and shows its code (here, in the log).</summary>
        private void RequestRemotePairing(string remoteName)
        {
            int id = Random.Next(1, int.MaxValue);
            PendingRemoteCodes[id] = Random.Next(1000, 10000).ToString();
            CLRLogger.Always(TAG, remoteName + " asks to pair and shows code " + PendingRemoteCodes[id]);
            RemotePairingRequested?.Invoke(remoteName, id);
        }

        public bool VerifyRemotePairing(string remoteName, string code, int remoteId)
        {
            string expected;
            if (!PendingRemoteCodes.TryGetValue(remoteId, out expected) || expected != code)
                return false;
            PendingRemoteCodes.Remove(remoteId);
            DateTime now = DateTime.Now;
            List<string> remotes = GetRecents("PairedRemotes");
            remotes.Add(string.Join("\t", remoteId, remoteName, now.ToShortDateString(), now.ToShortTimeString()));
            EngineStore.Set("PairedRemotes", string.Join("\n", remotes));
            return true;
        }

        public void DenyRemotePairing(int remoteId)
        {
            PendingRemoteCodes.Remove(remoteId);
        }

        public List<APRemoteDevice> GetPairedRemotes()
        {
            return GetRecents("PairedRemotes").Select(line => line.Split('\t'))
                .Select(p => new APRemoteDevice { remoteId = int.Parse(p[0]), Name = p[1], ConnectedDate = p[2], ConnectedTime = p[3] }).ToList();
        }

        public void UnPairRemote(int remoteId)
        {
            EngineStore.Set("PairedRemotes", string.Join("\n", GetRecents("PairedRemotes").Where(line => line.Split('\t')[0] != remoteId.ToString())));
        }
        #endregion

        #region Private helpers
        private List<string> GetRecents(string key)
        {
            string value = EngineStore.Get(key);
            return string.IsNullOrEmpty(value) ? new List<string>() : value.Split('\n').ToList();
        }

        /// <summary>Newest first, without repeats, at most MAXRECENTS.</summary>
        private void AddRecent(string key, string item)
        {
            List<string> recents = GetRecents(key);
            recents.Remove(item);
            recents.Insert(0, item);
            EngineStore.Set(key, string.Join("\n", recents.Take(MAXRECENTS)));
        }

        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);
        [DllImport("user32.dll")] private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);
        [DllImport("user32.dll")] private static extern bool IsWindowVisible(IntPtr hwnd);
        [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount);

        private static List<KeyValuePair<IntPtr, uint>> GetVisibleWindows()
        {
            List<KeyValuePair<IntPtr, uint>> windows = new List<KeyValuePair<IntPtr, uint>>();
            EnumWindows((hwnd, lParam) =>
            {
                uint processId;
                GetWindowThreadProcessId(hwnd, out processId);
                if (IsWindowVisible(hwnd) && GetWindowTitle(hwnd).Length > 0)
                    windows.Add(new KeyValuePair<IntPtr, uint>(hwnd, processId));
                return true;
            }, IntPtr.Zero);
            return windows;
        }

        private static string GetWindowTitle(IntPtr hwnd)
        {
            StringBuilder text = new StringBuilder(256);
            GetWindowText(hwnd, text, text.Capacity);
            return text.ToString();
        }
        #endregion
    }

    /// <summary>Keys and values kept in a file in the app's data folder, one "key=value" a line, values escaped.</summary>
    internal class KeyValueStore
    {
        private readonly string FilePath;
        private readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public KeyValueStore(string fileName)
        {
            FilePath = Path.Combine(ZaltefenWindowsEnvironment.GetDefaultOutputFileDirectory(ZaltefenWindowsRegistry.UseRoamingFolder), fileName);
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath).Where(l => l.Contains('=')))
                    Values[line.Substring(0, line.IndexOf('='))] = Uri.UnescapeDataString(line.Substring(line.IndexOf('=') + 1));
            }
        }

        public string Get(string key)
        {
            lock (Values)
            {
                string value;
                return Values.TryGetValue(key, out value) ? value : null;
            }
        }

        /// <summary>A null value removes the key.</summary>
        public void Set(string key, string value)
        {
            lock (Values)
            {
                if (value == null)
                    Values.Remove(key);
                else
                    Values[key] = value;
                File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "=" + Uri.EscapeDataString(kv.Value)));
            }
        }
    }
}
