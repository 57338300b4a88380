/*
 * Holds one shared NLog logger, created once at type initialization, for all callers.
 */
using NLog;

namespace Utility
{
    public static class SystemLog
    {
         public static Logger  CurrentLogger = LogManager.GetCurrentClassLogger();
    }
}
