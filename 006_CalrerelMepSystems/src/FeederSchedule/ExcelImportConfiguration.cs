using System.Collections.Generic;
using System.Linq;

namespace Calrerel.MepSystems.FeederSchedule
{
    /// <summary>
    /// A named feeder-schedule configuration: the workbook it was made from and its column map.
    /// </summary>
    public class ExcelImportConfiguration
    {
        public ExcelImportConfiguration()
        {
            Name = string.Empty;
            ExcelTemplateFilePath = string.Empty;
            WorksheetMap = new WorksheetMap();
        }

        public string Name { get; set; }

        public string ExcelTemplateFilePath { get; set; }

        public WorksheetMap WorksheetMap { get; set; }

        public bool IsDefault { get; set; }

        /// <summary>
        /// True when any mapping of the map writes spreadsheet values into a named parameter.
        /// </summary>
        public bool HasSetParameterValueMappings()
        {
            return WorksheetMap != null && AllMappings(WorksheetMap).Any(x => x.SetParameterValue && !string.IsNullOrEmpty(x.ParameterName));
        }

        private static IEnumerable<Mapping> AllMappings(WorksheetMap map)
        {
            return typeof(WorksheetMap).GetProperties()
                .Where(x => x.PropertyType == typeof(Mapping))
                .Select(x => (Mapping)x.GetValue(map, null))
                .Where(x => x != null);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
