using System;

namespace Calrerel.MepSystems.Logging
{
    /// <summary>
    /// A logging sink. The formatting helpers callers use (Error, InfoFormat, ...) are extension
    /// methods in LoggerExtensions over this one member.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Writes one event; exception may be null.
        /// </summary>
        void Log(LogEventType eventType, string message, Exception exception);
    }
}
