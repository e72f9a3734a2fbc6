using System.Collections.Generic;

namespace Calrerel.MepSystems.PanelSchedule
{
    /// <summary>
    /// The configurations offered for schedules of one circuit and phase count, and the one
    /// chosen.
    /// </summary>
    public class ScheduleOptions
    {
        public string NumberOfCircuits { get; set; }

        public string NumberOfPhases { get; set; }

        public List<string> ExportConfigurations { get; set; }

        public string SelectedExportConfiguration { get; set; }
    }
}
