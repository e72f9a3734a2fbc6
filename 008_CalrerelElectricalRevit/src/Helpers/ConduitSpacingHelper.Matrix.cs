using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Electrical.Revit.Settings;

namespace Calrerel.Electrical.Revit.Helpers
{
    /// <summary>
    /// The spacing matrix as the spacing commands read it: per conduit type, per diameter, the
    /// minimum spacings, with the horizontal and vertical spacing of a conduit in feet.
    /// </summary>
    public static partial class ConduitSpacingHelper
    {
        /// <summary>
        /// Spacing (inches) written for every size of every conduit type into a new default matrix.
        /// </summary>
        private const double DefaultSpacingInches = 1.0;

        /// <summary>
        /// The matrix last loaded by LoadSpacingSettings; the spacing look-ups read it.
        /// </summary>
        private static Dictionary<string, Dictionary<string, SpacingData>> _spacingSettings;

        /// <summary>
        /// Writes the default matrix file (Setup.DefaultSpacingMatrixFileName): every conduit type of
        /// the document with each size of its standard and the default spacing.
        /// </summary>
        public static void WriteDefaultMatrixSettings(Document document)
        {
            var sizeSettings = ConduitSizeSettings.GetConduitSizeSettings(document);
            var matrix = new Dictionary<string, SpacingMatrixVM>();
            foreach (ConduitType conduitType in new FilteredElementCollector(document).OfClass(typeof(ConduitType)))
            {
                var standardName = document.GetElement(conduitType.get_Parameter(BuiltInParameter.RBS_CONDUIT_STANDARD_TYPE_PARAM)?.AsElementId() ?? ElementId.InvalidElementId)?.Name;
                var sizes = sizeSettings.Where(x => x.Key == standardName).SelectMany(x => x.Value);
                matrix[conduitType.Name] = new SpacingMatrixVM
                {
                    ConduitType = conduitType.Name,
                    SpacingData = new ObservableCollection<SpacingDataVM>(sizes.Select(x => new SpacingDataVM
                    {
                        DiameterDouble = x.NominalDiameter,
                        MinimumHorizontalSpacing = DefaultSpacingInches,
                        MinimumVerticalSpacing = DefaultSpacingInches
                    }))
                };
            }

            SaveSpacingSettingsVM(Setup.Instance.DefaultSpacingMatrixFileName, matrix);
        }

        /// <summary>
        /// Reads the matrix file: conduit type name → diameter (as feet-inch text) → spacing data,
        /// and keeps it for the spacing look-ups. A missing file falls back to the default matrix
        /// file, as the setup does.
        /// </summary>
        public static Dictionary<string, Dictionary<string, SpacingData>> LoadSpacingSettings(string fileName)
        {
            var settings = new Dictionary<string, Dictionary<string, SpacingData>>();
            if (!File.Exists(fileName ?? "") && Setup.Instance != null)
            {
                fileName = Setup.Instance.DefaultSpacingMatrixFileName;
            }

            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                foreach (var matrix in LoadSpacingSettingsVM(fileName))
                {
                    var byDiameter = new Dictionary<string, SpacingData>();
                    foreach (var row in matrix.Value.SpacingData)
                    {
                        byDiameter[row.DiameterString] = new SpacingData
                        {
                            Diameter = row.DiameterDouble,
                            MinimumHorizontalSpacing = row.MinimumHorizontalSpacing,
                            MinimumVerticalSpacing = row.MinimumVerticalSpacing
                        };
                    }

                    settings[matrix.Key] = byDiameter;
                }
            }

            _spacingSettings = settings;
            return settings;
        }

        /// <summary>
        /// The conduit's minimum horizontal spacing in feet; false (and 0) when the matrix has no
        /// entry for its type.
        /// </summary>
        public static bool GetHorizontalSpacingValueFromSettings(Setup setup, Conduit conduit, out double spacing)
        {
            var data = FindSpacingData(setup, conduit);
            spacing = data == null ? 0 : data.MinimumHorizontalSpacing / 12;
            return data != null;
        }

        /// <summary>
        /// The conduit's minimum vertical spacing in feet; false (and 0) when the matrix has no entry
        /// for its type.
        /// </summary>
        public static bool GetVerticalSpacingValueFromSettings(Setup setup, Conduit conduit, out double spacing)
        {
            var data = FindSpacingData(setup, conduit);
            spacing = data == null ? 0 : data.MinimumVerticalSpacing / 12;
            return data != null;
        }

        /// <summary>
        /// The row for the conduit's diameter in the matrix of its type (of the default type when the
        /// setup applies one type's spacing to all): the same diameter, else the next larger one,
        /// else the largest.
        /// </summary>
        private static SpacingData FindSpacingData(Setup setup, Conduit conduit)
        {
            if (_spacingSettings == null)
            {
                LoadSpacingSettings(setup.SpacingMatrixFileName);
            }

            var typeName = setup.ApplyConuitTypeSpacingToAllTypes && !string.IsNullOrEmpty(setup.DefaultSpacingConuitType)
                ? setup.DefaultSpacingConuitType
                : conduit.MEPCurveType?.Name;
            if (typeName == null || !_spacingSettings.TryGetValue(typeName, out var byDiameter) || !byDiameter.Any())
            {
                return null;
            }

            var rows = byDiameter.Values.OrderBy(x => x.Diameter).ToList();
            return rows.FirstOrDefault(x => x.Diameter >= conduit.Diameter - 1e-6) ?? rows.Last();
        }
    }
}
