/*
 * Exercises ZaltefenVADInstallCheck: four-part driver version comparison, INF DriverVer strings
 * compared by date before version, the Windows build check read from the registry's
 * CurrentBuildNumber, and the asynchronous update check that reports through a callback. The build
 * test rewrites a real HKLM value, so it needs rights to write that key.
 */
using System.Threading;
using Microsoft.Win32;
using Xunit;
using Zaltefen;

namespace AirParrot3.Tests
{
    public class AudioDriverCheckTests
    {
        [Fact]
        public void DriverVersionsCompareByVersion()
        {
            Assert.True(ZaltefenVADInstallCheck.CompareDriverVersion("1.0.0.1", "1.0.0.0") > 0);
            Assert.True(ZaltefenVADInstallCheck.CompareDriverVersion("1.0.0.0", "1.3.0.0") < 0);
            Assert.Equal(0, ZaltefenVADInstallCheck.CompareDriverVersion("1.0.0.0", "1.0.0.0"));
        }

        [Fact]
        public void InfDriverVersionsCompareByDateThenVersion()
        {
            Assert.True(ZaltefenVADInstallCheck.CompareInfDriverVer("03/07/2025,11.57.17.779", "03/15/2025,1.0.0.0") < 0);
            Assert.True(ZaltefenVADInstallCheck.CompareInfDriverVer("03/15/2025,11.57.17.779", "03/15/2025,1.0.0.0") > 0);
        }

        [Fact]
        public void WindowsBuildsFrom19041AndUnknownBuildsAreSupported()
        {
            const string keyName = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                object original = key.GetValue("CurrentBuildNumber");
                try
                {
                    // With the value gone the build is unknown, which counts as supported; 17763
                    // is below 19041 and is rejected.
                    key.DeleteValue("CurrentBuildNumber", false);
                    Assert.True(ZaltefenVADInstallCheck.IsWindowsVersionSupported());
                    key.SetValue("CurrentBuildNumber", "17763");
                    Assert.False(ZaltefenVADInstallCheck.IsWindowsVersionSupported());
                    key.SetValue("CurrentBuildNumber", "19041");
                    Assert.True(ZaltefenVADInstallCheck.IsWindowsVersionSupported());
                }
                finally
                {
                    // Putting the original back in finally keeps a failed assert from leaving the
                    // machine reporting a test build number.
                    if (original == null)
                        key.DeleteValue("CurrentBuildNumber", false);
                    else
                        key.SetValue("CurrentBuildNumber", original);
                }
            }
        }

        [Fact]
        public void NoInstalledDriverNeedsNoUpdate()
        {
            bool? needsUpdate = null;
            ManualResetEventSlim done = new ManualResetEventSlim();

            // The result arrives through the callback, not the discarded return value; the test
            // waits up to 30 seconds for it and expects false.
            _ = ZaltefenVADInstallCheck.CheckIfZaltefenVADNeedsUpdate(result => { needsUpdate = result; done.Set(); });

            Assert.True(done.Wait(30000));
            Assert.False(needsUpdate);
        }
    }
}
