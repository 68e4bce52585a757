/*
 * Attaches the AirParrot logger and checks the lines it writes to CLRLogger's log file: DEBUG and
 * VERBOSE are tagged [D] and [V], while any other level, V included, is tagged [I], each tag
 * followed by [AP3].
 */
using System.IO;
using System.Linq;
using Xunit;
using Zaltefen;
using ZaltefenWPFObjects;

namespace AirParrot3.Tests
{
    public class CommonLoggerTests : TestEnvironment
    {
        [Fact]
        public void DebugAndVerboseKeepTheirLevelAndOtherLevelsLogAsInfo()
        {
            AirParrotCommonLogger.AttachCommonLoggingInstance();

            ZaltefenCommonLogger.WriteLine("debug line", ZaltefenCommonLogger.ZaltefenCommonLoggingLevel.DEBUG);
            ZaltefenCommonLogger.WriteLine("verbose line", ZaltefenCommonLogger.ZaltefenCommonLoggingLevel.VERBOSE);
            ZaltefenCommonLogger.WriteLine("other line", ZaltefenCommonLogger.ZaltefenCommonLoggingLevel.V);

            string[] lines = File.ReadAllLines(CLRLogger.LogFilePath);
            Assert.Contains(lines, l => l.EndsWith("[D] [AP3] debug line"));
            Assert.Contains(lines, l => l.EndsWith("[V] [AP3] verbose line"));
            Assert.Contains(lines, l => l.EndsWith("[I] [AP3] other line"));
        }
    }
}
