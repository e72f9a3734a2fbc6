using System.Collections.Generic;

namespace Calrerel.ConduitStudio.Revit.Models
{
    /// <summary>
    /// The settings file written by LFTSettings as one JSON line. Property names are the JSON keys.
    /// Every list and autoNumberOptions start initialised, so a file without them still loads.
    /// Lists start empty because the reader adds to them.
    /// </summary>
    public class LFTRibbonSettings
    {
        /// <summary>
        /// Lengths are kept in feet.
        /// </summary>
        public double minLength { get; set; }

        public double maxLength { get; set; }

        public double roundLengths { get; set; }

        public int maxBends { get; set; }

        public bool isImperial { get; set; }

        public bool autoNumber { get; set; }

        public bool alignMultiCouplings { get; set; }

        public bool limitSelection { get; set; }

        public bool OpenAutoNumberSettings { get; set; }

        public bool OverwriteBendSheets { get; set; }

        public bool AutoSyncRunData { get; set; }

        public bool submitAnalytics { get; set; }

        public bool relativeRotations { get; set; }

        public string selectedGroupBy { get; set; } = string.Empty;

        public string sheetMapPath { get; set; } = string.Empty;

        public string defaultFolderPath { get; set; } = string.Empty;

        public string userGuid { get; set; } = string.Empty;

        public double dockScale { get; set; } = 1.0;

        /// <summary>
        /// Fraction step for imperial text, 1/8 inch by default.
        /// </summary>
        public decimal rounding { get; set; } = 0.125m;

        public List<BendLength> bendLengths { get; set; } = new List<BendLength>();

        public List<DataParameter> dataParameters { get; set; } = new List<DataParameter>();

        public List<BendOffset> bendOffsets { get; set; } = new List<BendOffset>();

        public AutoNumber autoNumberOptions { get; set; } = new AutoNumber();
    }
}
