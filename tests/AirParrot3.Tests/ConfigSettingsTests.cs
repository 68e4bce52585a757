/*
 * Checks AirParrotConfigSettings against the test config: present values are parsed, including the
 * fractional interval 250.5 and the locale string, while missing or unparsable flags read as
 * false.
 */
using Xunit;

namespace AirParrot3.Tests
{
    /// <summary>Reads this test assembly's App.config.</summary>
    public class ConfigSettingsTests
    {
        [Fact]
        public void ValuesAreReadFromTheConfigWithDefaultsForMissingOrBadOnes()
        {
            Assert.True(AirParrotConfigSettings.ShowDebugButtons);
            Assert.Equal(250.5, AirParrotConfigSettings.DebugTimerInterval);
            Assert.Equal("fr-FR", AirParrotConfigSettings.LocationCode);

            Assert.False(AirParrotConfigSettings.EnableStatsLogging);
            Assert.False(AirParrotConfigSettings.UseQAEndpoints);
        }
    }
}
