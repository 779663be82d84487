using System;
using NLog;
using Step.Database;

namespace Step.Utils
{
    /// <summary>
    /// Writes errors to the server's log.
    /// </summary>
    public static class ExceptionManager
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static void ManageError(Constants.ERROR_LEVEL level, string message, bool throwException)
        {
            logger.Log(ToLogLevel(level), message);
            if (throwException)
                throw new Exception(message);
        }

        public static void ManageException(Constants.ERROR_LEVEL level, Exception ex)
        {
            logger.Log(ToLogLevel(level), ex);
        }

        private static LogLevel ToLogLevel(Constants.ERROR_LEVEL level)
        {
            switch (level)
            {
                case Constants.ERROR_LEVEL.INFO: return LogLevel.Info;
                case Constants.ERROR_LEVEL.WARNING: return LogLevel.Warn;
                case Constants.ERROR_LEVEL.FATAL: return LogLevel.Fatal;
                default: return LogLevel.Error;
            }
        }
    }
}
