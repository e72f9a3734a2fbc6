namespace Calrerel.MepSystems.Logging
{
    /// <summary>
    /// Severity of a logged event, lowest first. A logger writes events at or above its level.
    /// </summary>
    public enum LogEventType
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
