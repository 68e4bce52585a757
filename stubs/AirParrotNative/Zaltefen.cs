// Stand-in for the engine's shared types: the log, discovered receivers, applications, remotes
// and the licence server client. The licence server is not rebuilt: this client always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using ZaltefenWPFObjects;

namespace Zaltefen
{
    public enum LogLevel { V, D, I, INFORMATION, WARNING, ERROR }

    /// <summary>Appends to "AirParrot 3.log" in the app's data folder, from the set level up.</summary>
    public static class CLRLogger
    {
        private static readonly object LogLock = new object();

        /// <summary>Everything is logged until the settings set a level.</summary>
        public static LogLevel LoggingLevel = LogLevel.V;

        public static string LogFilePath
        {
            get { return Path.Combine(ZaltefenWindowsEnvironment.GetDefaultOutputFileDirectory(ZaltefenWindowsRegistry.UseRoamingFolder), "AirParrot 3.log"); }
        }

        public static void V(string tag, string text) { Write(LogLevel.V, tag, text); }
        public static void D(string tag, string text) { Write(LogLevel.D, tag, text); }
        public static void I(string tag, string text) { Write(LogLevel.I, tag, text); }
        public static void W(string tag, string text) { Write(LogLevel.WARNING, tag, text); }
        public static void E(string tag, string text) { Write(LogLevel.ERROR, tag, text); }

        /// <summary>At I whatever the level: the codes that the stand-in receivers show, which a user reads here.</summary>
        internal static void Always(string tag, string text) { Write(LogLevel.I, tag, text, true); }

        private static void Write(LogLevel level, string tag, string text, bool always = false)
        {
            // INFORMATION is the same rank as I.
            LogLevel threshold = LoggingLevel == LogLevel.INFORMATION ? LogLevel.I : LoggingLevel;
            if (level < threshold && !always)
                return;
            string letter = level == LogLevel.WARNING ? "W" : level == LogLevel.ERROR ? "E" : level.ToString();
            lock (LogLock)
            {
                File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + letter + "] [" + tag + "] " + text + Environment.NewLine);
            }
        }
    }

    public enum SQMDNSServiceDeviceType
    {
        SQMDNSServiceDeviceTypeUnknown,
        SQMDNSServiceDeviceTypeAirPlay,
        SQMDNSServiceDeviceTypeChromecast,
        SQMDNSServiceDeviceTypeDLNA
    }

    /// <summary>A receiver found by discovery.</summary>
    public class SQMDNSService
    {
        public string Name { get; set; }
        public bool HasPin { get; set; }
        public bool IsAirPlayMirroring { get; set; }
        public SQMDNSServiceDeviceType DeviceType { get; set; }
    }

    /// <summary>A running application, or one of its windows (in Children).</summary>
    public class APApplication
    {
        public string Name { get; set; }
        public string WindowName { get; set; }
        public int ProcessID { get; set; }
        public List<APApplication> Children { get; set; }
        public IntPtr HwndPointer { get; set; }
        public IntPtr IconPointer { get; set; }
    }

    /// <summary>A display as the engine knows it; the program keeps its own desktop list.</summary>
    public class APDisplay { }

    /// <summary>A paired AirParrot Remote.</summary>
    public class APRemoteDevice
    {
        public string Name { get; set; }
        public string ConnectedDate { get; set; }
        public string ConnectedTime { get; set; }
        public int remoteId { get; set; }
    }

    public interface ISQLicenseValidationCallback
    {
        void PhoneHomeCompleted(bool success, string message);
        void ValidateBLCompleted(bool valid, string message);
    }

    /// <summary>Licence server client stand-in: every request is refused through the callback.</summary>
    public class SQLicenseValidation
    {
        private readonly ISQLicenseValidationCallback Callback;
        private bool UseQAEndpoints;

        public SQLicenseValidation(ISQLicenseValidationCallback callback)
        {
            Callback = callback;
        }

        public void SetUseQAEndpoints(bool useQAEndpoints)
        {
            UseQAEndpoints = useQAEndpoints;
        }

        public void PhoneHome(string license, string appVersion)
        {
            CLRLogger.I("License", "Phone home for version " + appVersion + (UseQAEndpoints ? " (QA)" : "") + ": refused");
            Callback?.PhoneHomeCompleted(false, "The licence server refused the request.");
        }

        public void ValidateBL(string license, string appVersion)
        {
            CLRLogger.I("License", "Validate licence for version " + appVersion + (UseQAEndpoints ? " (QA)" : "") + ": refused");
            Callback?.ValidateBLCompleted(false, "The licence server refused the key.");
        }
    }
}
