/*
 * Adapts a log4net logger to ILogger. CreateRollingFileLogger builds or reuses a log4net
 * repository named after the logger, configures it once with a size-rolling file appender, and
 * returns a wrapper over a logger from that repository; Log then maps each LogEventType to the
 * matching log4net call.
 */
using System;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Calrerel.MepSystems.Logging
{
    /// <summary>
    /// ILogger over a log4net logger.
    /// </summary>
    public class Log4netLogger : ILogger
    {
        private readonly log4net.ILog _log;

        public Log4netLogger(log4net.ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Creates a logger of its own repository that writes to a rolling file (10 files of 5 MB)
        /// at or above the given level.
        /// </summary>
        public static ILogger CreateRollingFileLogger(string loggerName, string filePath, LogEventType logEvent)
        {
            // One repository per logger name keeps each rolling file's appender and level apart
            // from other loggers.
            string repositoryName = loggerName + ".Repository";
            Hierarchy hierarchy;
            try
            {
                // log4net throws LogException when no repository has this name, so the first call
                // creates it in the catch.
                hierarchy = (Hierarchy)log4net.LogManager.GetRepository(repositoryName);
            }
            catch (log4net.Core.LogException)
            {
                hierarchy = (Hierarchy)log4net.LogManager.CreateRepository(repositoryName);
            }

            // Configured is set after setup, so a later call with the same logger name reuses the
            // first file and level and ignores its own filePath and logEvent.
            if (!hierarchy.Configured)
            {
                var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline%exception");
                layout.ActivateOptions();

                var appender = new RollingFileAppender()
                {
                    Name = loggerName,
                    File = filePath,
                    AppendToFile = true,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxSizeRollBackups = 10,
                    MaximumFileSize = "5MB",
                    StaticLogFileName = true,
                    LockingModel = new FileAppender.MinimalLock(),
                    Layout = layout
                };
                // MinimalLock holds the file only while writing; ActivateOptions must run after
                // the properties are set for them to take effect.
                appender.ActivateOptions();

                hierarchy.Root.AddAppender(appender);
                // Events below this level are dropped for every logger in the repository.
                hierarchy.Root.Level = ToLevel(logEvent);
                hierarchy.Configured = true;
            }

            return new Log4netLogger(log4net.LogManager.GetLogger(repositoryName, loggerName));
        }

        public void Log(LogEventType eventType, string message, Exception exception)
        {
            switch (eventType)
            {
                case LogEventType.Debug:
                    _log.Debug(message, exception);
                    break;
                case LogEventType.Info:
                    _log.Info(message, exception);
                    break;
                case LogEventType.Warn:
                    _log.Warn(message, exception);
                    break;
                case LogEventType.Error:
                    _log.Error(message, exception);
                    break;
                // Fatal, and any value outside the enum, is logged as fatal.
                default:
                    _log.Fatal(message, exception);
                    break;
            }
        }

        private static Level ToLevel(LogEventType logEvent)
        {
            switch (logEvent)
            {
                case LogEventType.Debug: return Level.Debug;
                case LogEventType.Info: return Level.Info;
                case LogEventType.Warn: return Level.Warn;
                case LogEventType.Error: return Level.Error;
                default: return Level.Fatal;
            }
        }
    }
}
