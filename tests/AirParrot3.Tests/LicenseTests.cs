/*
 * Covers AirParrotLicense: the trial kept as a stored start date, licence checks that need the
 * native engine, key formatting, and the PhoneHome and ValidateBL requests that answer through
 * ISQLicenseValidationCallback. RecordingCallback turns each answer into a string, so a test can
 * assert which requests ran and what they reported.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zaltefen;
using ZaltefenWPFObjects;

namespace AirParrot3.Tests
{
    public class LicenseTests : TestEnvironment
    {
        [Fact]
        public void FirstRunStartsTheTrialTodayAndAStartEightDaysBackIsExpired()
        {
            // IsTrialExpired is read before any start is stored; the test expects the trial then
            // to start today and not be expired.
            Assert.False(AirParrotLicense.IsTrialExpired);
            Assert.Equal(DateTime.Today, AirParrotLicense.TrialStartDate);
            Assert.False(AirParrotLicense.IsTrialExpired);

            // A start eight days back lies past the seven days the test names, so the same trial
            // now reads as expired.
            AirParrotLicense.StoreTrialStart(ZaltefenConversion.ConvertDateTimeToString(DateTime.Now.AddDays(-8)));
            Assert.True(AirParrotLicense.IsTrialExpired);
        }

        [Fact]
        public void TrialStartedWithinSevenDaysIsNotExpired()
        {
            DateTime start = DateTime.Now.AddDays(-6);
            AirParrotLicense.StoreTrialStart(ZaltefenConversion.ConvertDateTimeToString(start));

            Assert.False(AirParrotLicense.IsTrialExpired);
            Assert.Equal(start.Date, AirParrotLicense.TrialStartDate.Date);
        }

        [Fact]
        public void UnreadableFutureAndExpiredTrialDatesCountAsExpired()
        {
            // A start that does not parse, one three days in the future, and a current trial after
            // ExpireTrial all count as expired.
            AirParrotLicense.StoreTrialStart("not a date");
            Assert.True(AirParrotLicense.IsTrialExpired);

            AirParrotLicense.StoreTrialStart(ZaltefenConversion.ConvertDateTimeToString(DateTime.Now.AddDays(3)));
            Assert.True(AirParrotLicense.IsTrialExpired);

            AirParrotLicense.StoreTrialStart(ZaltefenConversion.ConvertDateTimeToString(DateTime.Now));
            AirParrotLicense.ExpireTrial();
            Assert.True(AirParrotLicense.IsTrialExpired);
        }

        [Fact]
        public void CheckLicenseIsValidNeedsTheEngineAndRejectsAnEmptyKey()
        {
            // Without a native instance the check throws NotImplementedException instead of
            // returning false; with one, an empty key is rejected.
            AirParrotLicense.AirParrotNativeInstance = null;
            Assert.Throws<NotImplementedException>(() => AirParrotLicense.CheckLicenseIsValid("ABCDEF"));

            AirParrotLicense.AirParrotNativeInstance = new AirParrotNative.AirParrotNative();
            Assert.False(AirParrotLicense.CheckLicenseIsValid(""));
        }

        [Fact]
        public void FormatLicenseDropsSpacesAndEndsWithOneNullCharacter()
        {
            // Spaces anywhere are removed and exactly one trailing null character is kept: input
            // already ending in \0 gets no second one, and an empty key gives null.
            Assert.Equal("ABC-DEF\0", AirParrotLicense.FormatLicense(" ABC - DEF "));
            Assert.Equal("ABC-DEF\0", AirParrotLicense.FormatLicense("ABC-DEF\0"));
            Assert.Null(AirParrotLicense.FormatLicense(""));
        }

        [Fact]
        public void PhoneHomeIsSentOnlyForAKeyNotYetReported()
        {
            RecordingCallback callback = new RecordingCallback();

            // An empty key sends nothing, nor does any key once PhonedHome is true; only the call
            // with PhonedHome false reaches the callback, which reports no success.
            new AirParrotLicense().PhoneHome("", callback);
            AirParrotRegistrySettings.PhonedHome = true;
            new AirParrotLicense().PhoneHome("ABCDEF-123456", callback);
            Assert.Empty(callback.Answers);

            AirParrotRegistrySettings.PhonedHome = false;
            new AirParrotLicense().PhoneHome("ABCDEF-123456", callback);
            Assert.Equal(new[] { "PhoneHome False" }, callback.Answers);
        }

        [Fact]
        public void KeyIsValidatedOnlyWhenNotValidatedInThreeDays()
        {
            RecordingCallback callback = new RecordingCallback();

            // An empty key or BLNeedsValidated set to true gives no answer; with the flag false
            // the key is checked once and reported as not valid.
            new AirParrotLicense().ValidateBL("", callback);
            AirParrotRegistrySettings.BLNeedsValidated = true;
            new AirParrotLicense().ValidateBL("ABCDEF-123456", callback);
            Assert.Empty(callback.Answers);

            AirParrotRegistrySettings.BLNeedsValidated = false;
            new AirParrotLicense().ValidateBL("ABCDEF-123456", callback);
            Assert.Equal(new[] { "ValidateBL False" }, callback.Answers);
        }

        private class RecordingCallback : ISQLicenseValidationCallback
        {
            public List<string> Answers = new List<string>();

            public void PhoneHomeCompleted(bool success, string message) { Answers.Add("PhoneHome " + success); }

            public void ValidateBLCompleted(bool valid, string message) { Answers.Add("ValidateBL " + valid); }
        }
    }
}
