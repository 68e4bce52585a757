using System;
using Xunit;
using ZaltefenWPFObjects;

namespace AirParrot3.Tests
{
    public class LicenseTests : TestEnvironment
    {
        [Fact]
        public void FirstRunStartsTheTrialTodayAndAStartEightDaysBackIsExpired()
        {
            Assert.False(AirParrotLicense.IsTrialExpired);
            Assert.Equal(DateTime.Today, AirParrotLicense.TrialStartDate);
            Assert.False(AirParrotLicense.IsTrialExpired);

            AirParrotLicense.StoreTrialStart(ZaltefenConversion.ConvertDateTimeToString(DateTime.Now.AddDays(-8)));
            Assert.True(AirParrotLicense.IsTrialExpired);
        }

        [Fact]
        public void StoredLicenseKeyReadsBackAndDataWithoutADateIsNoKey()
        {
            AirParrotRegistrySettings.LicenseKey = "ABCDEF-123456";
            Assert.Equal("ABCDEF-123456", AirParrotRegistrySettings.LicenseKey);

            AirParrotRegistrySettings.LicenseKey = "GHIJKL-789012";
            WriteRegistry(Microsoft.Win32.Registry.CurrentUser, "KH", ZaltefenEncryption.EncryptString("GHIJKL-789012"));
            Assert.Null(AirParrotRegistrySettings.LicenseKey);
        }
    }
}
