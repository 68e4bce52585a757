using Zaltefen;
using ZaltefenWPFObjects;

namespace AirParrot3
{
    public class AirParrotCommonLogger : ZaltefenCommonLogger
    {
        /// <summary>
        /// Attaches an "AirParrotCommonLogger" instance to the <see cref="LoggingInstance"/> property.
        /// Any code referencing this assembly can log through the common logger automatically
        /// </summary>
        public static void AttachCommonLoggingInstance()
        {
            // Replaces any logger already attached, so whichever call runs last wins.
            LoggingInstance = new AirParrotCommonLogger();
        }

        /// <summary>
        /// Implements logging functionality using the native AirParrot client
        /// </summary>
        /// <param name="logline"></param>
        public override void Log(string logline, ZaltefenCommonLoggingLevel level)
        {
            // Any level other than DEBUG and VERBOSE, including ones added later, is logged at
            // info level under the "AP3" tag.
            switch (level)
            {
                case ZaltefenCommonLoggingLevel.DEBUG:
                    CLRLogger.D("AP3", logline);
                    break;

                case ZaltefenCommonLoggingLevel.VERBOSE:
                    CLRLogger.V("AP3", logline);
                    break;

                default:
                    CLRLogger.I("AP3", logline);
                    break;
            }
        }
    }
}
