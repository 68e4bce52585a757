/*
 * Checks license keys and a local trial period. PhoneHome and ValidateBL send a license to
 * SQLicenseValidation along with the running assembly's version, and report back through the
 * caller's callback. Each of them is skipped when its registry flag shows the work is already
 * done. CheckIsTrialExpired reads the stored trial start and starts a new trial when none is
 * stored, and it keeps TrialStartDate in step with what it decides. License keys are checked by
 * the shared native instance, which must be assigned before CheckLicenseIsValid is called.
 */
using AirParrotNative;
using Zaltefen;
using System;
using System.Reflection;
using System.Windows;

namespace AirParrot3
{
    public class AirParrotLicense : ZaltefenWPFObjects.ZaltefenProgramData
    {
        /// <summary>
        /// Must be assigned elsewhere before CheckLicenseIsValid runs, because that method throws
        /// while this is null.
        /// </summary>
        internal static AirParrotNative.AirParrotNative AirParrotNativeInstance;

        private static string TAG = "License";

        private static DateTime _TrialStartDate;

        internal void PhoneHome(string licenseWitHyphens, Zaltefen.ISQLicenseValidationCallback callback)
        {
            if (String.IsNullOrEmpty(licenseWitHyphens))
            {
                return;
            }

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            
            if (AirParrotRegistrySettings.PhonedHome == false)
            {
                Zaltefen.SQLicenseValidation sqlv = new Zaltefen.SQLicenseValidation(callback);
                if (AirParrotConfigSettings.UseQAEndpoints)
                {
                    sqlv.SetUseQAEndpoints(true);
                }
                sqlv.PhoneHome(licenseWitHyphens, version.Major+"."+version.Minor+"."+version.Build);
            }
        }

        /// <summary>
        /// Works the same way as PhoneHome, but it is gated on BLNeedsValidated being true rather
        /// than on a flag being false.
        /// </summary>
        internal void ValidateBL(string licenseWitHyphens, Zaltefen.ISQLicenseValidationCallback callback)
        {
            if (String.IsNullOrEmpty(licenseWitHyphens))
            {
                return;
            }

            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            if (AirParrotRegistrySettings.BLNeedsValidated == true)
            {
                Zaltefen.SQLicenseValidation sqlv = new Zaltefen.SQLicenseValidation(callback);
                if (AirParrotConfigSettings.UseQAEndpoints)
                {
                    sqlv.SetUseQAEndpoints(true);
                }
                sqlv.ValidateBL(licenseWitHyphens, version.Major + "." + version.Minor + "." + version.Build);
            }
        }

        /// <summary>
        /// Each read reruns the whole check, so every read can write a new trial start to storage
        /// and adds a log entry.
        /// </summary>
        internal static bool IsTrialExpired
        {
            get { return CheckIsTrialExpired(); }
        }

        internal static DateTime TrialStartDate
        {
            get { return _TrialStartDate; }
            set { _TrialStartDate = value; }
        }

        private static bool CheckIsTrialExpired()
        {
            // This fallback value stays only when the stored date is rejected below; the other
            // branches overwrite it.
            TrialStartDate = new DateTime(2015, 4, 14);

            String savedTrialStart = AirParrotLicense.GetTrialStart();
            // No stored start means this is the first check: the trial begins today at midnight,
            // is saved, and counts as not expired.
            if (String.IsNullOrEmpty(savedTrialStart))
            {
                CLRLogger.I(TAG, "Trial not yet started");
                TrialStartDate = DateTime.Today;
                AirParrotLicense.StoreTrialStart(ZaltefenWPFObjects.ZaltefenConversion.ConvertDateTimeToString(TrialStartDate));
                return false;
            }
            else
            {
                DateTime? savedTrialStartDate = null;
                // A stored value that fails to parse, falls before the earliest accepted start, or
                // lies more than a day in the future is reported as expired.
                if (ZaltefenWPFObjects.ZaltefenWPFExtendedFunctionality.TryParseDateTime(savedTrialStart, out savedTrialStartDate) == false
                    || savedTrialStartDate == null
                    || savedTrialStartDate < new DateTime(2015, 2, 1)
                    || savedTrialStartDate > DateTime.Now.AddDays(1))
                {
                    CLRLogger.I(TAG, "Invalid trial date");
                    return true;
                }

                TrialStartDate = (DateTime)savedTrialStartDate;

                // The trial is valid for seven days after the stored start, inclusive. A trial
                // begun on a Monday at midnight is still valid at exactly midnight the next Monday
                // and is expired any moment later.
                if (DateTime.Now <= ((DateTime)savedTrialStartDate).AddDays(7))
                {
                    CLRLogger.I(TAG, "Trial valid");
                    return false;
                }
                else
                {
                    CLRLogger.I(TAG, "Trial expired");
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns false for an empty key and also when the native validator throws, so callers
        /// cannot tell a failed check from an invalid key.
        /// </summary>
        internal static Boolean? CheckLicenseIsValid(string license)
        {
            if (AirParrotNativeInstance == null)
            {
                throw new NotImplementedException("AirParrotNativeInstance not set");
            }

            if (String.IsNullOrEmpty(license))
            {
                return false;
            }

            try
            {
                return AirParrotNativeInstance.ValidateLicenseKey(license);
            }
            catch
            {
                return false;
            }
        }

        internal static void ExpireTrial()
        {
            // Stores a date earlier than the accepted lower bound. The next expiry check rejects
            // it whether or not it parses, and reports the trial as expired.
            StoreTrialStart((new DateTime(1901, 1, 1)).ToString());
        }

        /// <summary>
        /// Removes every space and appends one trailing null character unless one is already there,
        /// so "AB CD" becomes "ABCD" plus a null character. Null or empty input gives null.
        /// </summary>
        internal static String FormatLicense(String license)
        {
            if (String.IsNullOrEmpty(license))
            {
                return null;
            }

            license = license.Replace(" ", "");

            if (!license.EndsWith("\0"))
            {
                license += "\0";
            }

            return license;
        }
    }
}
