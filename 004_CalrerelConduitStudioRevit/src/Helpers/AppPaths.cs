using System.IO;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
    /// <summary>
    /// Folders the add-in writes to.
    /// </summary>
    internal static class AppPaths
    {
        /// <summary>
        /// Folder of the log files, zipped into the diagnostics package.
        /// </summary>
        internal static string usingDir = Path.Combine(Constants.SettingsFolder, "Logs");
    }
}
