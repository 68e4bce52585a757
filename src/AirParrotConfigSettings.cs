/*
 * Reads application settings from the executable's configuration file and exposes each one as a
 * static property. Every property is lazy: on its first get it reads its key from
 * ConfigurationManager.AppSettings through one of the private helpers, sets its paired Loaded flag
 * and caches the result. Each later get returns the cached value without rereading. The field
 * initializers matter only until that first read. After it, the value comes from the base class's
 * conversion helper, even when the key is absent from the file.
 */
using System.Configuration;

using ZaltefenWPFObjects;

namespace AirParrot3
{
	/// <summary>
	/// Various AirParrot settings that are read from the AirParrot3.exe configuration file
	/// </summary>
	public class AirParrotConfigSettings : ZaltefenConfigSettings
	{
		/// <summary>
		/// NaN marks the interval as not yet read; once loaded, the value from
		/// GetConfigValueAsDouble replaces it.
		/// </summary>
		private static bool _DebugTimerIntervalLoaded = false;
		private static double _DebugTimerInterval = double.NaN;
		public static double DebugTimerInterval
		{
			get
			{
                // The flag, not the value, records whether the file was read, because false, NaN
                // or null can all be real results.
                if (!_DebugTimerIntervalLoaded)
                {
                    _DebugTimerInterval = GetConfigValueAsDouble("DebugTimerInterval");
                    _DebugTimerIntervalLoaded = true;
                }
                return _DebugTimerInterval;
			}
		}

        private static bool _EnableDebugTimerLoaded = false;
        private static bool _EnableDebugTimer = false;
        public static bool EnableDebugTimer
        {
            get
            {
                if (!_EnableDebugTimerLoaded)
                {
                    // After this first read the flag stays set for the process lifetime, so edits
                    // to the configuration file take effect only after a restart.
                    _EnableDebugTimer = GetConfigValueAsBool("EnableDebugTimer");
                    _EnableDebugTimerLoaded = true;
                }
                return _EnableDebugTimer;
            }
        }

        private static bool _EnableDecodedFrameLoggingLoaded = false;
        private static bool _EnableDecodedFrameLogging = false;
        public static bool EnableDecodedFrameLogging
		{
			get
			{
                if (!_EnableDecodedFrameLoggingLoaded)
                {
                    _EnableDecodedFrameLogging = GetConfigValueAsBool("EnableDecodedFrameLogging");
                    _EnableDecodedFrameLoggingLoaded = true;
                }
                return _EnableDecodedFrameLogging;
			}
		}

        private static bool _EnableStatsLoggingLoaded = false;
        private static bool _EnableStatsLogging = false;
        public static bool EnableStatsLogging
		{
			get
			{
                if (!_EnableStatsLoggingLoaded)
                {
                    _EnableStatsLogging = GetConfigValueAsBool("EnableStatsLogging");
                    _EnableStatsLoggingLoaded = true;
                }
                return _EnableStatsLogging;
			}
		}

       private static bool _FakePaddleUnusableLoaded = false;
       private static bool _FakePaddleUnusable = false;
       public static bool FakePaddleUnusable
       {
           get
           {
                if (!_FakePaddleUnusableLoaded)
                {
                    _FakePaddleUnusable = GetConfigValueAsBool("FakePaddleUnusable");
                    _FakePaddleUnusableLoaded = true;
                }
                return _FakePaddleUnusable;
           }
       }

        private static bool _LocationCodeLoaded = false;
        /// <summary>
        /// The "en-US" initializer is replaced on the first get by whatever GetConfigValueAsString
        /// returns for the key, including when the key is missing.
        /// </summary>
        private static string _LocationCode = "en-US";
        public static string LocationCode
        {
            get
            {
                if (!_LocationCodeLoaded)
                {
                    _LocationCode = GetConfigValueAsString("LocationCode");
                    _LocationCodeLoaded = true;
                }
                return _LocationCode;
            }
        }

        private static bool _LogStartupLoaded = false;
        private static bool _LogStartup = false;
        public static bool LogStartup
        {
            get
            {
                if (!_LogStartupLoaded)
                {
                    _LogStartup = GetConfigValueAsBool("LogStartup");
                    _LogStartupLoaded = true;
                }
                return _LogStartup;
            }
        }

        private static bool _ShowDebugButtonsLoaded = false;
        private static bool _ShowDebugButtons = false;
        public static bool ShowDebugButtons
		{
			get
			{
                if (!_ShowDebugButtonsLoaded)
                {
                    _ShowDebugButtons = GetConfigValueAsBool("ShowDebugButtons");
                    _ShowDebugButtonsLoaded = true;
                }
                return _ShowDebugButtons;
			}
		}

         private static bool _ShowDebugMenuOptionsLoaded = false;
         private static bool _ShowDebugMenuOptions = false;
         public static bool ShowDebugMenuOptions
         {
             get
             {
                if (!_ShowDebugMenuOptionsLoaded)
                {
                    _ShowDebugMenuOptions = GetConfigValueAsBool("ShowDebugMenuOptions");
                    _ShowDebugMenuOptionsLoaded = true;
                }
                return _ShowDebugMenuOptions;
             }
         }

    private static bool _UseQAEndpointsLoaded = false;
    private static bool _UseQAEndpoints = false;
    public static bool UseQAEndpoints
    {
      get
      {
        if (!_UseQAEndpointsLoaded)
        {
          // Same lazy pattern as the other flags: read once, cache, and never reread.
          _UseQAEndpoints = GetConfigValueAsBool("UseQAEndpoints");
          _UseQAEndpointsLoaded = true;
        }
        return _UseQAEndpoints;
      }
    }

		#region Private Methods

		/// <summary>
		/// Each helper passes the executable's appSettings collection to the base-class overload of
		/// the same name, which does the parsing.
		/// </summary>
		private static bool GetConfigValueAsBool(string key)
		{
			return GetConfigValueAsBool(ConfigurationManager.AppSettings, key);
		}

		private static double GetConfigValueAsDouble(string key)
		{
			return GetConfigValueAsDouble(ConfigurationManager.AppSettings, key);
		}

		private static string GetConfigValueAsString(string key)
		{
			return GetConfigValueAsString(ConfigurationManager.AppSettings, key);
		}

		#endregion Private Methods
	}
}
