/*
 * Wraps ILogger.Log in short calls for each severity, passing a null exception except in the two
 * Error overloads that take one. The Format variants build the message with string.Format before
 * logging, so their text is formatted even when the logger's level drops the event.
 */
using System;

namespace Calrerel.MepSystems.Logging
{
    /// <summary>
    /// The message forms callers use on an ILogger, called either as extensions or statically.
    /// </summary>
    public static class LoggerExtensions
    {
        public static void Debug(this ILogger logger, string message)
        {
            logger.Log(LogEventType.Debug, message, null);
        }

        public static void DebugFormat(this ILogger logger, string format, params object[] args)
        {
            // string.Format throws FormatException when the format names more arguments than are
            // passed, and the call fails before anything is logged.
            logger.Log(LogEventType.Debug, string.Format(format, args), null);
        }

        public static void Info(this ILogger logger, string message)
        {
            logger.Log(LogEventType.Info, message, null);
        }

        public static void InfoFormat(this ILogger logger, string format, params object[] args)
        {
            logger.Log(LogEventType.Info, string.Format(format, args), null);
        }

        public static void Warn(this ILogger logger, string message)
        {
            logger.Log(LogEventType.Warn, message, null);
        }

        public static void WarnFormat(this ILogger logger, string format, params object[] args)
        {
            logger.Log(LogEventType.Warn, string.Format(format, args), null);
        }

        public static void Error(this ILogger logger, string message)
        {
            logger.Log(LogEventType.Error, message, null);
        }

        public static void Error(this ILogger logger, Exception exception, string message)
        {
            logger.Log(LogEventType.Error, message, exception);
        }

        /// <summary>
        /// The exception comes first, before the format and its arguments.
        /// </summary>
        public static void ErrorFormat(this ILogger logger, Exception exception, string format, params object[] args)
        {
            logger.Log(LogEventType.Error, string.Format(format, args), exception);
        }
    }
}
