using Calrerel.ConduitStudio.Revit;

namespace R
{
    /// <summary>
    /// Hidden strings of the settings file code (LFTSettings). The texts are not
    /// given here: each member returns its own name, except where a caller needs a working value.
    /// </summary>
    internal static class QRS
    {
        internal static string 눚눒() => nameof(눚눒);

        internal static string 눚뉃() => nameof(눚뉃);

        internal static string 눚뉔() => nameof(눚뉔);

        internal static string 눚뉜() => nameof(눚뉜);

        /// <summary>
        /// The settings file under the settings folder, named as in Constants.SettingsFilePath.
        /// </summary>
        internal static string 눚뉪() => "\\" + $"{Strings.SettingsFileName()}" + $"{Strings.SettingsFileExtension()}";

        internal static string 눚뉫() => nameof(눚뉫);

        /// <summary>
        /// Written before the JSON on the settings line; empty as in frmAppSettings' export, so GetSettings can parse its own file.
        /// </summary>
        internal static string 눚늃() => "";
    }
}
