namespace Calrerel.MepSystems.PanelSchedule
{
    /// <summary>
    /// Ties a model parameter of a panel or circuit to the workbook cell (panel) or column
    /// (circuit) it is exported to.
    /// </summary>
    public class FieldMapping
    {
        public string ParameterName { get; set; }

        /// <summary>
        /// A cell reference such as "B3" for a panel field, or a column such as "C" for a circuit
        /// field.
        /// </summary>
        public string ExcelCell { get; set; }
    }
}
