/*
 * Keeps the program's user settings in static fields with built-in defaults and moves them to and
 * from a key-value store reached through MainWindow. Each property getter calls LoadSettings until
 * the SettingsLoaded flag is set, so the first read triggers a full load. LoadSettings parses each
 * stored string and keeps the current field value when the text is missing or does not parse,
 * except where it falls back to a fixed default. SaveSettings writes every value back as text,
 * mostly in the upper-cased forms LoadSettings expects. The selected source is stored as a group
 * of keys that depends on its source type.
 */
using System;
using System.Windows;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using Zaltefen;
using ZaltefenWPFObjects;

namespace AirParrot3
{
    /// <summary>
    /// All members are static, so the whole program shares one set of settings values.
    /// </summary>
    public class AirParrotSettings : ZaltefenSettings
	{
        #region Reference data for validation
        private static string TAG = "Settings";
        /// <summary>
        /// Language code used whenever the stored code is missing or is not a key of
        /// PreferredLanguagesDictionary.
        /// </summary>
        private const string DEFAULTSUPPORTEDPREFERREDLANGUAGE = "en";
        /// <summary>
        /// Cache filled on first access through PreferredLanguagesDictionary; null until then.
        /// </summary>
        private static Dictionary<string, string> _PreferredLanguagesDictionary;
        #endregion

        #region Settings enumerations
        /// <summary>
        /// Persisted as the upper-cased enum name, so the stored text is "OFF", "ON" or
        /// "DEVICEDEFAULT".
        /// </summary>
        public enum SubtitleOptions
        {
            Off,
            On,
            DeviceDefault
        };
        #endregion

        #region Local variables, loaded and saved values
        /// <summary>
        /// These initial values apply until a load succeeds. Several parse calls in LoadSettings
        /// pass the current field as their fallback, so a value that cannot be read keeps what is
        /// here.
        /// </summary>
        private static LogLevel _LoggingLevel = LogLevel.I;
        private static bool _AutoReconnect = false;
        private static bool _UseClassicDesktopCapture = false;
        private static bool _Force720p = false;
        /// <summary>
        /// Starts as the user's profile folder and is replaced only when the store holds a non-null
        /// value for this key.
        /// </summary>
        private static string _LastMediaFileOpenFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        private static int _MaxFrameRate = 30;
        private static bool _MirroringReminder = false;
        private static int _MirroringReminderLength = 30;
        /// <summary>
        /// Computed from the current culture during static initialization, but LoadSettings
        /// replaces it with a listed code or "en", so it lasts only until a load completes.
        /// </summary>
        private static string _PreferredLanguage = GetCurrentLanguageCode();
        /// <summary>
        /// Null means no source; it stays null unless the store holds both a name and a recognised
        /// type.
        /// </summary>
        private static AirParrotSourceListItem _SelectedSource = null;
        private static bool _ShowMouseCursor = true;
        private static SubtitleOptions _Subtitles = SubtitleOptions.DeviceDefault;
        #endregion

        #region Property getters / setters
        public static LogLevel LoggingLevel
        {
            // Reading any setting first loads every setting, so a getter can return the defaults
            // above only while LoadSettings keeps returning early.
            get
            {
                if (!SettingsLoaded)
                    LoadSettings();

                return _LoggingLevel;
            }

            // Setters only change the field and do not set SettingsLoaded. A value assigned before
            // the first load can therefore be overwritten when a later getter triggers
            // LoadSettings.
            set
            {
                _LoggingLevel = value;
            }
        }
        public static bool AutoReconnect
        {
            get
            {
                if (!SettingsLoaded)
                    LoadSettings();

                return _AutoReconnect;
            }

            set
            {
                _AutoReconnect = value;
            }
        }
        public static bool UseClassicDesktopCapture
        {
            get
            {
                if (!SettingsLoaded)
                    LoadSettings();

                return _UseClassicDesktopCapture;
            }

            set
            {
                _UseClassicDesktopCapture = value;
            }
        }
        public static bool Force720p
        {
            get
            {
                if (!SettingsLoaded)
                    LoadSettings();

                return _Force720p;
            }

            set
            {
                _Force720p = value;
            }
        }
        public static string LastMediaFileOpenFolder
        {
            get
            {
                if (!SettingsLoaded)
                    LoadSettings();

                return _LastMediaFileOpenFolder;
            }
            set
            {
                _LastMediaFileOpenFolder = value;
            }
        }
        public static int MaxFrameRate
        {
            get
            {
                if (!SettingsLoaded)
                    LoadSettings();

                return _MaxFrameRate;
            }

            set
            {
                _MaxFrameRate = value;
            }
        }
        public static bool MirroringReminder
        {
            get
            {
                if (!SettingsLoaded)
                    LoadSettings();

                return _MirroringReminder;
            }

            set
            {
                _MirroringReminder = value;
            }
        }
	    /// <summary>
	    /// Built once on first access and then reused, so every caller sees the same dictionary
	    /// instance.
	    /// </summary>
	    public static Dictionary<string, string> PreferredLanguagesDictionary
	    {
	         get
	         {
	             if (_PreferredLanguagesDictionary == null)
	                _PreferredLanguagesDictionary = GetPreferredLanguagesDictionary();

	             return _PreferredLanguagesDictionary;
             }
	    }
        public static int MirroringReminderLength
        {
            get
            {
                if (!SettingsLoaded)
                    LoadSettings();

                return _MirroringReminderLength;
            }

            set
            {
                _MirroringReminderLength = value;
            }
        }
        public static string PreferredLanguage
        {
            get
            {
                if (!SettingsLoaded)
                    LoadSettings();

                return _PreferredLanguage;
            }

            set
            {
                _PreferredLanguage = value;
            }
        }
        public static AirParrotSourceListItem SelectedSource
        {
            get
            {
                if (!SettingsLoaded)
                    LoadSettings();

                return _SelectedSource;
            }

            set
            {
                _SelectedSource = value;
            }
        }
	    public static bool ShowMouseCursor
	    {
	        get
	        {
	            if (!SettingsLoaded)
	                LoadSettings();

	            return _ShowMouseCursor;
	        }

	        set
	        {
	            _ShowMouseCursor = value;
	        }
	    }
        public static SubtitleOptions Subtitles
        {
            get
            {
                if (!SettingsLoaded)
                    LoadSettings();

                return _Subtitles;
            }

            set
            {
                _Subtitles = value;
            }
        }
        #endregion

        #region Private helper methods
	    /// <summary>
	    /// Returns the two-letter ISO code of the current culture (for example "en" for en-US) and
	    /// logs it at info level.
	    /// </summary>
	    private static string GetCurrentLanguageCode()
	    {
            string currentLanguageCode = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            ZaltefenCommonLogger.WriteLine("Current culture language code: " + currentLanguageCode, ZaltefenCommonLogger.ZaltefenCommonLoggingLevel.I);

            return currentLanguageCode;
	    }

        /// <summary>
        /// Maps each accepted language code to its display name. Only the keys are checked by
        /// LoadSettings, and the lookup is case-sensitive, so a stored "EN" is rejected and becomes
        /// "en".
        /// </summary>
        private static Dictionary<string, string> GetPreferredLanguagesDictionary()
        {
            Dictionary<string, string> preferredLanguagesDictionary = new Dictionary<string, string>()
            {
                { "en", "English"},
                { "fr", "Français"},
                { "de", "Deutsch"},
                { "ja", "日本語"},
                { "nl", "Nederlands (Vlaams)"},
                { "it", "Italiano"},
                { "es", "Español"},
                { "da", "Dansk"},
                { "fi", "Suomi"},
                { "nb", "Norsk bokmål"},
                { "sv", "Svenska"},
                { "ko", "한국어"},
                { "zh", "中文"},
                { "ru", "Русский"},
                { "pl", "Polish"},
                { "pr", "Português"},
                { "id", "Indonesian"},
                { "tr", "Türkçe"},
                { "hu", "Magyar"},
                { "el", "ελληνικά"},
                { "ca", "Català"},
                { "hi", "हिन्दी"},
                { "th", "ไทย"},
                { "ms", "بهاس ملايو "},
                { "cs", "čeština"},
                { "sk", "Slovenčina"},
                { "vi", "Tiếng Việt"},
                { "ro", "Română"},
                { "uk", "українська мова"},
                { "hr", "Hrvatski Jezik" }
            };

            return preferredLanguagesDictionary;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Reads each key from the store in turn and overwrites the matching field. Keys that are
        /// missing or do not parse either keep the field's current value or reset it to a fixed
        /// default, depending on the setting.
        /// </summary>
        public static void LoadSettings()
        {
            // Without the main window and its native instance the store cannot be read. Returning
            // here leaves SettingsLoaded unset, so every later getter retries the load and returns
            // the current field values in the meantime.
            if (MainWindow.MainWindowInstance == null || MainWindow.MainWindowInstance.AirParrotNativeInstance == null)
            {
                return;
            }

            string t = null;
            bool tryResult = false;
            double tryDoubleResult = double.NaN;
            int tryIntResult = 0;

            // AutoReconnect from KV store
            t = MainWindow.GetKVStoreValue("AutoReconnect");
            // The current field value is passed as the helper's fallback, and the field is changed
            // only when the helper reports success.
            if (ZaltefenWPFExtendedFunctionality.TryParseBool(t, _AutoReconnect, out tryResult))
            {
                _AutoReconnect = tryResult;
            }

            // Force720p from KV store
            t = MainWindow.GetKVStoreValue("Force720p");
            if (ZaltefenWPFExtendedFunctionality.TryParseBool(t, _Force720p, out tryResult))
            {
                _Force720p = tryResult;
            }

            // LastMediaFileOpenFolder from KV store
            t = MainWindow.GetKVStoreValue("LastMediaFileOpenFolder");
            // A missing key (null) keeps the current folder; any other string, including an empty
            // one, replaces it.
            _LastMediaFileOpenFolder = (t == null) ? _LastMediaFileOpenFolder : t;

            // LoggingLevel from KV store
            t = MainWindow.GetKVStoreValue("LoggingLevel");
            // The store holds the upper-cased enum name written by SaveSettings; anything else,
            // including a missing key, resets to I.
            switch (t)
            {
                case "D":
                    _LoggingLevel = LogLevel.D;
                    break;

                case "V":
                    _LoggingLevel = LogLevel.V;
                    break;

                case "INFORMATION":
                    _LoggingLevel = LogLevel.INFORMATION;
                    break;

                case "WARNING":
                    _LoggingLevel = LogLevel.WARNING;
                    break;

                case "ERROR":
                    _LoggingLevel = LogLevel.ERROR;
                    break;

                // "I" itself has no case and lands here with the same result. A missing key also
                // resets a level chosen through the setter back to I.
                default:
                    _LoggingLevel = LogLevel.I;
                    break;
            }

            // Max Frame Rate from KV store
            t = MainWindow.GetKVStoreValue("MaxFrameRate");
            // Integers follow the same rule as booleans: with a missing or unparsable value
            // MaxFrameRate keeps its current value, 30 by default.
            if (ZaltefenWPFExtendedFunctionality.TryParseInt(t, _MaxFrameRate, out tryIntResult))
            {
                _MaxFrameRate = tryIntResult;
            }

            // MirroringReminder from KV store
            t = MainWindow.GetKVStoreValue("MirroringReminder");
            if (ZaltefenWPFExtendedFunctionality.TryParseBool(t, _MirroringReminder, out tryResult))
            {
                _MirroringReminder = tryResult;
            }

            // MirroringReminderLength from KV store
            t = MainWindow.GetKVStoreValue("MirroringReminderLength");
            if (ZaltefenWPFExtendedFunctionality.TryParseInt(t, _MirroringReminderLength, out tryIntResult))
            {
                _MirroringReminderLength = tryIntResult;
            }

            // Preferred Language from KV store
            t = MainWindow.GetKVStoreValue("PreferredLanguage");
            // Example: with culture "he" and no stored key, t is null and the language becomes
            // "en", not "he". A stored "de" is a key and is kept.
            if (t != null && PreferredLanguagesDictionary.ContainsKey(t))
            {
                _PreferredLanguage = t;
            }
            else
            {
                _PreferredLanguage = DEFAULTSUPPORTEDPREFERREDLANGUAGE;
            }

            // Selected Source from KV store (including required object)
            string selectedSourceName = MainWindow.GetKVStoreValue("SelectedSource_Name", true);
            // Both source keys are read with the extra true argument, which matches the true third
            // argument SaveSettings uses when writing every SelectedSource_ key.
            string selectedSourceTypeString = MainWindow.GetKVStoreValue("SelectedSource_Type", true);

            // If either the name or the type is missing or empty, _SelectedSource keeps its
            // previous value rather than being cleared.
            if (!String.IsNullOrEmpty(selectedSourceName) && !String.IsNullOrEmpty(selectedSourceTypeString))
            {
                _SelectedSource = new AirParrotSourceListItem();
                _SelectedSource.Name = selectedSourceName;

                // The type strings are SourceType names upper-cased by SaveSettings, for example
                // ExtendedDesktop gives "EXTENDEDDESKTOP" and AudioOnly gives "AUDIOONLY".
                switch (selectedSourceTypeString)
                {
                    case "APP":
                        ZaltefenCommonLogger.WriteLine("[UX] [SETTINGS] Saved source is an app", ZaltefenCommonLogger.ZaltefenCommonLoggingLevel.V);
                        _SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.App;
                        _SelectedSource.ApplicationWindowName = MainWindow.GetKVStoreValue("SelectedSource_AppWindowName", true);

                        break;

                    case "DISPLAY":
                        ZaltefenCommonLogger.WriteLine("[UX] [SETTINGS] Saved source is a display", ZaltefenCommonLogger.ZaltefenCommonLoggingLevel.V);

                        _SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.Display;

                        t = MainWindow.GetKVStoreValue("SelectedSource_DisplayIndex", true);
                        // DisplayIndex is assigned only when the stored text parses. If it does
                        // not, the new item keeps whatever DisplayIndex it had when constructed.
                        if (ZaltefenWPFExtendedFunctionality.TryParseInt(t, -1, out tryIntResult))
                        {
                            _SelectedSource.DisplayIndex = tryIntResult;
                        }

                        t = MainWindow.GetKVStoreValue("SelectedSource_DisplayResWidth", true);
                        // Width and height are parsed separately, so one can load while the other
                        // keeps the item's initial value.
                        if (ZaltefenWPFExtendedFunctionality.TryParseDouble(t, out tryDoubleResult))
                        {
                            _SelectedSource.DisplayResWidth = tryDoubleResult;
                        }

                        t = MainWindow.GetKVStoreValue("SelectedSource_DisplayResHeight", true);
                        if (ZaltefenWPFExtendedFunctionality.TryParseDouble(t, out tryDoubleResult))
                        {
                            _SelectedSource.DisplayResHeight = tryDoubleResult;
                        }

                        break;

                    case "EXTENDEDDESKTOP":
                        ZaltefenCommonLogger.WriteLine("[UX] [SETTINGS] Saved source is extended desktop", ZaltefenCommonLogger.ZaltefenCommonLoggingLevel.I);

                        _SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.ExtendedDesktop;

                        break;

                    case "AUDIOONLY":
                        ZaltefenCommonLogger.WriteLine("[UX] [SETTINGS] Saved source is audio only", ZaltefenCommonLogger.ZaltefenCommonLoggingLevel.I);

                        _SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.AudioOnly;

                        break;

                    case "MEDIA":
                        ZaltefenCommonLogger.WriteLine("[UX] [SETTINGS] Saved source is media", ZaltefenCommonLogger.ZaltefenCommonLoggingLevel.I);

                        _SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.Media;

                        _SelectedSource.MediaFileName = MainWindow.GetKVStoreValue("SelectedSource_MediaFileName", true);
                        _SelectedSource.MediaFilePath = MainWindow.GetKVStoreValue("SelectedSource_MediaFilePath", true);

                        break;

                    // An unrecognised type string discards the item just created, so
                    // _SelectedSource ends up null even if it held a source before this load.
                    default:
                        _SelectedSource.SourceType = AirParrotSourceListItem.SourceTypes.Unknown;

                        _SelectedSource = null;

                        break;
                }
            }

            // ShowMouseCursor from KV store
            t = MainWindow.GetKVStoreValue("ShowMouseCursor");
            if (ZaltefenWPFExtendedFunctionality.TryParseBool(t, _ShowMouseCursor, out tryResult))
            {
                _ShowMouseCursor = tryResult;
            }

            // Subtitles from KV store
            t = MainWindow.GetKVStoreValue("Subtitles");
            // DeviceDefault is saved as "DEVICEDEFAULT", which has no case here and reaches the
            // default branch with the same result; a missing key also gives DeviceDefault.
            switch (t)
            {
                case "OFF":
                    _Subtitles = SubtitleOptions.Off;
                    break;

                case "ON":
                    _Subtitles = SubtitleOptions.On;
                    break;

                default:
                    _Subtitles = SubtitleOptions.DeviceDefault;
                    break;
            }

            // UseClassicCaptureMode from KV store
            t = MainWindow.GetKVStoreValue("UseClassicDesktopCapture");
            if (ZaltefenWPFExtendedFunctionality.TryParseBool(t, _UseClassicDesktopCapture, out tryResult))
            {
                _UseClassicDesktopCapture = tryResult;
            }

            // Set only after every key has been read, so the getters stop calling LoadSettings
            // from here on; an early return above never reaches this line.
            SettingsLoaded = true;
        }

        /// <summary>
        /// Writes each setting at verbose level through the getters, so calling it before a load
        /// triggers LoadSettings first. LoggingLevel and Subtitles are upper-cased, the same form
        /// SaveSettings stores.
        /// </summary>
        internal static void LogSettings()
        {
            CLRLogger.V(TAG, "[UX] [SETTINGS] AutoReconnect " + AutoReconnect.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] Force720p " + Force720p.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] LastMediaFileOpenFolder " + LastMediaFileOpenFolder);
            CLRLogger.V(TAG, "[UX] [SETTINGS] LoggingLevel " + LoggingLevel.ToString().ToUpper());
            CLRLogger.V(TAG, "[UX] [SETTINGS] MaxFrameRate " + MaxFrameRate.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] MirroringReminder " + MirroringReminder.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] MirroringReminderLength " + MirroringReminderLength.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] PreferredLanguage " + PreferredLanguage.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] Subtitles " + Subtitles.ToString().ToUpper());
            CLRLogger.V(TAG, "[UX] [SETTINGS] ShowMouseCursor " + ShowMouseCursor.ToString());
            CLRLogger.V(TAG, "[UX] [SETTINGS] UseClassicDesktopCapture " + UseClassicDesktopCapture.ToString());
        }

        /// <summary>
        /// Values are read through the getters. If no load has completed yet, the first getter
        /// (AutoReconnect) runs LoadSettings, which replaces fields assigned since startup with
        /// stored values before anything is written.
        /// </summary>
        public static void SaveSettings()
        {
            // General settings are written with false as the third argument, matching the
            // one-argument GetKVStoreValue reads in LoadSettings; bools are stored as "True" or
            // "False".
            MainWindow.SetValueInKVStore("AutoReconnect", AutoReconnect.ToString(), false, true);
            MainWindow.SetValueInKVStore("Force720p", Force720p.ToString(), false, true);
            MainWindow.SetValueInKVStore("LastMediaFileOpenFolder", LastMediaFileOpenFolder, false, true);
            MainWindow.SetValueInKVStore("LoggingLevel", LoggingLevel.ToString().ToUpper(), false, true);
            MainWindow.SetValueInKVStore("MaxFrameRate", MaxFrameRate.ToString(), false, true);
            MainWindow.SetValueInKVStore("MirroringReminder", MirroringReminder.ToString(), false, true);
            MainWindow.SetValueInKVStore("MirroringReminderLength", MirroringReminderLength.ToString(), false, true);
            MainWindow.SetValueInKVStore("PreferredLanguage", PreferredLanguage.ToString(), false, true);

            // Selected Source
            if (_SelectedSource != null)
            {
                // The source keys use true as the third argument, matching the
                // GetKVStoreValue(key, true) reads. Only the keys for the current type are
                // written, and keys left from an earlier type are not removed here.
                MainWindow.SetValueInKVStore("SelectedSource_Name", _SelectedSource.Name, true, true);
                MainWindow.SetValueInKVStore("SelectedSource_Type", _SelectedSource.SourceType.ToString().ToUpper(), true, true);

                // ExtendedDesktop and AudioOnly need no extra keys, since LoadSettings rebuilds
                // them from name and type alone.
                switch (_SelectedSource.SourceType)
                {
                    case AirParrotSourceListItem.SourceTypes.App:
                        MainWindow.SetValueInKVStore("SelectedSource_AppWindowName", _SelectedSource.ApplicationWindowName, true, true);
                        break;

                    case AirParrotSourceListItem.SourceTypes.Display:
                        MainWindow.SetValueInKVStore("SelectedSource_DisplayIndex", _SelectedSource.DisplayIndex.ToString(), true, true);
                        MainWindow.SetValueInKVStore("SelectedSource_DisplayResWidth", _SelectedSource.DisplayResWidth.ToString(), true, true);
                        MainWindow.SetValueInKVStore("SelectedSource_DisplayResHeight", _SelectedSource.DisplayResHeight.ToString(), true, true);
                        break;

                    case AirParrotSourceListItem.SourceTypes.Media:
                        MainWindow.SetValueInKVStore("SelectedSource_MediaFileName", _SelectedSource.MediaFileName.ToString(), true, true);
                        MainWindow.SetValueInKVStore("SelectedSource_MediaFilePath", _SelectedSource.MediaFilePath.ToString(), true, true);

                        break;
                }
            }

            // Stored upper-cased so that LoadSettings can match "OFF" and "ON"; DeviceDefault
            // round-trips through the default branch.
            MainWindow.SetValueInKVStore("Subtitles", Subtitles.ToString().ToUpper(), false, true);
            MainWindow.SetValueInKVStore("ShowMouseCursor", ShowMouseCursor.ToString(), false, true);
            MainWindow.SetValueInKVStore("UseClassicDesktopCapture", UseClassicDesktopCapture.ToString(), false, true);

            // Internal flags
            MainWindow.SetValueInKVStore("SettingSaved", DateTime.Now.ToString(), false, false);

            // The same timestamp key is written once with each value of the third argument, the
            // argument that separates the source keys from the general ones above. Both writes
            // pass false as the fourth argument, unlike every setting written above.
            MainWindow.SetValueInKVStore("SettingSaved", DateTime.Now.ToString(), true, false);
        }
        #endregion
    }
}
