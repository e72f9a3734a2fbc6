using System.Collections.Generic;

namespace Calrerel.MepSystems.PanelSchedule
{
    /// <summary>
    /// The configurations offered for inserts of one circuit count, and the one chosen.
    /// </summary>
    public class InsertOptions
    {
        public string NumberOfCircuits { get; set; }

        public List<string> ExportConfigurations { get; set; }

        public string SelectedExportConfiguration { get; set; }
    }
}
