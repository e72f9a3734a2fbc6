namespace Calrerel.MepSystems.PanelSchedule
{
    /// <summary>
    /// A panel-schedule template for a number of circuits and phases, exported with a named
    /// panel-schedule configuration.
    /// </summary>
    public class Schedule
    {
        public string Name { get; set; }

        public string NumberOfCircuits { get; set; }

        public string NumberOfPhases { get; set; }

        public string ExportConfiguration { get; set; }
    }
}
