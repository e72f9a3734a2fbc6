using System.Collections.Generic;
using System.IO;
using Calrerel.Electrical.Revit.Settings;
using Newtonsoft.Json;

namespace Calrerel.Electrical.Revit.Helpers
{
    /// <summary>
    /// Spacing matrix files (*.spacing): per conduit type, the spacing by diameter, as JSON.
    /// Diameters are in feet, spacings in inches.
    /// </summary>
    public static partial class ConduitSpacingHelper
    {
        /// <summary>
        /// The matrix per conduit type, for the Setup dialog's grid.
        /// </summary>
        public static Dictionary<string, SpacingMatrixVM> LoadSpacingSettingsVM(string fileName)
        {
            var settings = JsonConvert.DeserializeObject<Dictionary<string, SpacingMatrixVM>>(File.ReadAllText(fileName));
            return settings ?? new Dictionary<string, SpacingMatrixVM>();
        }

        public static void SaveSpacingSettingsVM(string fileName, Dictionary<string, SpacingMatrixVM> spacingSettings)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(folder);
            File.WriteAllText(fileName, JsonConvert.SerializeObject(spacingSettings, Formatting.Indented));
        }
    }
}
