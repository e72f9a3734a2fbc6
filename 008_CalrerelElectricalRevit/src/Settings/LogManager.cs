namespace Calrerel.Electrical.Revit.Settings
{
    using Calrerel.MepSystems.Logging;
    using System.IO;

    internal class LogManager
    {
        private static ILogger logger;

        /// <summary>
        /// Gets the log4net.logger this plugin will be using to log events
        /// </summary>
        public static ILogger Logger
        {
            get
            {
                // Created lazily on first use, then reused; the check has no lock, so two threads
                // arriving together could each create a logger.
                if (logger == null)
                {
                    // Debug level, so every event is written to the rolling file.
                    LogEventType evtLogLevel = LogEventType.Debug;
                    
                    logger = Log4netLogger.CreateRollingFileLogger(
                        loggerName: "Calrerel.Electrical.Revit",
                        filePath: GetLogFilePath(),
                        logEvent: evtLogLevel
                        );
                }

                return logger;
            }
        }

        private static string GetLogFilePath()
        {
            // Give the correct path for the Log.txt file to be saved on.
            string filePath = Path.Combine(Path.GetTempPath(), "Calrerel.Electrical.Revit", "Log.txt");
            FileInfo fileInfo = new FileInfo(filePath);
            // The folder under the temp path may not exist on first run, and it is created before
            // the logger is given the file path.
            if (!fileInfo.Directory.Exists)
            {
                fileInfo.Directory.Create();
            }

            return filePath;
        }
    }
}
