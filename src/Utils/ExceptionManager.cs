/*
 * Logs errors through one NLog logger named after the class, always at Error level. ManageError
 * can also throw a plain Exception carrying the same message after logging it; ManageException
 * only logs.
 */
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
            logger.Error(message);
            if (throwException)
                throw new Exception(message);
        }

        public static void ManageException(Constants.ERROR_LEVEL level, Exception ex)
        {
            logger.Error(ex);
        }
    }
}
