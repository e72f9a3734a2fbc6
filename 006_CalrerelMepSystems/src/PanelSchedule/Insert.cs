namespace Calrerel.MepSystems.PanelSchedule
{
    /// <summary>
    /// A panel-insert (or switchboard) template: a workbook layout for a number of circuits,
    /// exported with a named panel-schedule configuration.
    /// </summary>
    public class Insert
    {
        public string Name { get; set; }

        /// <summary>
        /// Number of circuits, as text (e.g. "42").
        /// </summary>
        public string NumberOfCircuits { get; set; }

        /// <summary>
        /// Name of the ExcelExportConfiguration used for this template.
        /// </summary>
        public string ExportConfiguration { get; set; }
    }
}
