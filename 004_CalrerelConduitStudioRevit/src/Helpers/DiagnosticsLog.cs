/*
 * Sets up NLog in code and replaces any logging configuration that was active before. Each log
 * line carries the long date, the upper-case level, the logger name, the message and the full
 * exception text.
 */
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Logging setup: every message from Debug up goes to a daily file in AppPaths.usingDir.
    /// </summary>
    internal static class DiagnosticsLog
    {
        internal static void InitializeFile()
        {
            // The folder must exist before the file target writes into it; CreateDirectory does
            // nothing when the folder is already there.
            Directory.CreateDirectory(AppPaths.usingDir);

            LoggingConfiguration config = new LoggingConfiguration();
            FileTarget fileTarget = new FileTarget("file")
            {
                FileName = Path.Combine(AppPaths.usingDir, "ConduitStudio_${shortdate}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}"
            };
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, fileTarget);
            LogManager.Configuration = config;
        }
    }
}
