/*
 * Checks that AirParrotRegistrySettings reads its values back from the registry under the test
 * settings key, and how its getters react to stored data the setters did not write. Each test
 * starts from the clean state that TestEnvironment leaves. It either sets values through the
 * static properties or writes raw values with WriteRegistry, then reads them back through the
 * properties. Dispose also removes the Run entry that the launch-at-login test creates.
 */
using System;
using Microsoft.Win32;
using Xunit;
using ZaltefenWPFObjects;

namespace AirParrot3.Tests
{
    public class RegistrySettingsTests : TestEnvironment
    {
        /// <summary>
        /// Per-user auto-start key; the test expects LaunchAtLogin to depend on the AirParrot3
        /// value stored under it.
        /// </summary>
        private const string RUNKEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        public override void Dispose()
        {
            // OpenSubKey returns null when the key is missing, hence the null check. Passing false
            // to DeleteValue stops it throwing when the value was never written. This runs before
            // the base cleanup of the settings key and data folders.
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RUNKEY, true))
                run?.DeleteValue("AirParrot3", false);
            base.Dispose();
        }

        [Fact]
        public void StoredLicenseKeyReadsBackAndDataWithoutADateIsNoKey()
        {
            AirParrotRegistrySettings.LicenseKey = "ABCDEF-123456";
            Assert.Equal("ABCDEF-123456", AirParrotRegistrySettings.LicenseKey);

            AirParrotRegistrySettings.LicenseKey = "GHIJKL-789012";
            // Overwrites the stored value with only the encrypted key, so there is no date
            // alongside it and the getter reports no key at all.
            WriteRegistry(Registry.CurrentUser, "KH", ZaltefenEncryption.EncryptString("GHIJKL-789012"));
            Assert.Null(AirParrotRegistrySettings.LicenseKey);
        }

        [Fact]
        public void LicenseKeySetterIgnoresEmptyValues()
        {
            AirParrotRegistrySettings.LicenseKey = "ABCDEF-123456";
            // The setter drops both empty and null, so the first key survives.
            AirParrotRegistrySettings.LicenseKey = "";
            AirParrotRegistrySettings.LicenseKey = null;

            Assert.Equal("ABCDEF-123456", AirParrotRegistrySettings.LicenseKey);
        }

        [Fact]
        public void ForceExpireLicenseClearsTheKeyAndAsksForValidationAndReport()
        {
            AirParrotRegistrySettings.LicenseKey = "ABCDEF-123456";
            AirParrotRegistrySettings.PhonedHome = true;
            AirParrotRegistrySettings.BLNeedsValidated = true;

            // One call is expected to clear the key, reset PhonedHome and mark the license for
            // revalidation.
            AirParrotRegistrySettings.ForceExpireLicense();

            Assert.Null(AirParrotRegistrySettings.LicenseKey);
            Assert.False(AirParrotRegistrySettings.PhonedHome);
            Assert.True(AirParrotRegistrySettings.BLNeedsValidated);
        }

        [Fact]
        public void BLNeedsValidatedWhenMissingUnreadableOrOlderThanThreeDays()
        {
            // Nothing is stored under blv yet, so validation is due.
            Assert.True(AirParrotRegistrySettings.BLNeedsValidated);

            WriteRegistry(Registry.CurrentUser, "blv", ZaltefenEncryption.EncodeToBase64("not a date"));
            Assert.True(AirParrotRegistrySettings.BLNeedsValidated);

            // Assigning true is expected to record a validation now, so the getter reads false
            // straight afterwards; getter and setter are not symmetric.
            AirParrotRegistrySettings.BLNeedsValidated = true;
            Assert.False(AirParrotRegistrySettings.BLNeedsValidated);

            // Four days back is past the three-day window, so validation is due again.
            WriteRegistry(Registry.CurrentUser, "blv", ZaltefenEncryption.EncodeToBase64(DateTime.Now.AddDays(-4).ToString()));
            Assert.True(AirParrotRegistrySettings.BLNeedsValidated);
        }

        [Fact]
        public void LaunchAtLoginIsOnOnlyForThisExecutablesPath()
        {
            AirParrotRegistrySettings.LaunchAtLogin = true;
            Assert.True(AirParrotRegistrySettings.LaunchAtLogin);

            // Set again first so that the check below fails only because of the path, not because
            // the value is missing.
            AirParrotRegistrySettings.LaunchAtLogin = true;
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RUNKEY))
                run.SetValue("AirParrot3", "C:\\Other\\AirParrot3.exe");
            Assert.False(AirParrotRegistrySettings.LaunchAtLogin);
        }

        [Fact]
        public void MachineWideSystemTrayModeWinsOverTheUsersChoice()
        {
            AirParrotRegistrySettings.SystemTrayMode = false;
            // The LocalMachine value takes priority over the false stored for the current user.
            WriteRegistry(Registry.LocalMachine, "SystemTrayMode", "True");

            Assert.True(AirParrotRegistrySettings.SystemTrayMode);
            Assert.True(AirParrotRegistrySettings.SystemTrayModeSetInLocalMachine);
        }

        [Fact]
        public void MassDeploymentKeyIsReadFromTheMachine()
        {
            // Written only to the machine hive; the getter is expected to read the Key value from
            // there.
            WriteRegistry(Registry.LocalMachine, "Key", "MASSKEY-123456");

            Assert.Equal("MASSKEY-123456", AirParrotRegistrySettings.GetMassDeploymentLicenseKey());
        }
    }
}
