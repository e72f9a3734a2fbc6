namespace Calrerel.MepSystems.FeederSchedule
{
    /// <summary>
    /// What a feeder-schedule write-back puts into the workbook.
    /// </summary>
    public class ExcelExportConfiguration
    {
        /// <summary>
        /// Append a row for each model feeder that the workbook lacks.
        /// </summary>
        public bool AppendNewRevitOnlyRows { get; set; }

        public bool SetTotalConduitBendAngles { get; set; }

        public bool SetTotalConduitLength { get; set; }

        public bool SetTotalWireLength { get; set; }

        /// <summary>
        /// Fill the wire database, quantity, size, type and insulation columns.
        /// </summary>
        public bool SetWirePullData { get; set; }
    }
}
