/*
 * Holds one feeder row read from the workbook: text fields keep the cell text as read, counts are
 * whole numbers and sizes and lengths are doubles, with CarrierType derived from
 * CarrierTypeString. OriginKey and DestinationKey give the trimmed equipment names for matching.
 */
namespace Calrerel.MepSystems.FeederSchedule
{
    /// <summary>
    /// One feeder row of a feeder-schedule workbook. RecordIndex locates the row as
    /// S[sheet]R[row] (row 1-based, as in the workbook).
    /// </summary>
    public class Record
    {
        /// <summary>
        /// ExcelImporter never sets this, so records read from the workbook leave it false.
        /// </summary>
        public bool IsNew { get; set; }

        public string RecordIndex { get; set; }

        public string RunID { get; set; }

        public string EquipmentOrigin { get; set; }

        public string OriginLocation { get; set; }

        public string EquipmentDestination { get; set; }

        public string DestinationLocation { get; set; }

        public string EquipmentSizeLabel { get; set; }

        public string PanelType { get; set; }

        public string Voltage { get; set; }

        public string PanelAicRating { get; set; }

        public string PanelFeedLocation { get; set; }

        public string FeederTag { get; set; }

        /// <summary>
        /// Raw carrier text as read; CarrierType is derived from it when the record is built by
        /// ExcelImporter.
        /// </summary>
        public string CarrierTypeString { get; set; }

        public string WireDatabaseLabel { get; set; }

        public string WireSizeLabel { get; set; }

        public string WireType { get; set; }

        public string WireInsulation { get; set; }

        public string PhaseWireSizeLabel { get; set; }

        public string PhaseWireType { get; set; }

        public string PhaseWireInsulation { get; set; }

        public string NeutralWireSizeLabel { get; set; }

        public string NeutralWireType { get; set; }

        public string NeutralWireInsulation { get; set; }

        public string GroundSizeLabel { get; set; }

        public string GroundType { get; set; }

        public string GroundInsulation { get; set; }

        public string InstallationType { get; set; }

        public string Status { get; set; }

        public string Custom1 { get; set; }

        public string Custom2 { get; set; }

        public string Custom3 { get; set; }

        public string Custom4 { get; set; }

        public string Custom5 { get; set; }

        public string Custom6 { get; set; }

        public string Custom7 { get; set; }

        public string Custom8 { get; set; }

        public string Custom9 { get; set; }

        /// <summary>
        /// ExcelImporter fills this and the four quantities below through ToInt: the cell number
        /// rounded to a whole count, or 0 for an empty or non-numeric cell.
        /// </summary>
        public int FeederSets { get; set; }

        public int WireQuantity { get; set; }

        public int PhaseWireQuantity { get; set; }

        public int NeutralWireQuantity { get; set; }

        public int GroundQuantity { get; set; }

        /// <summary>
        /// Not set by ExcelImporter, so it stays 0 for records it reads.
        /// </summary>
        public int SourceDocumentIndex { get; set; }

        /// <summary>
        /// This and the two lengths below are 0.0 when their cell is empty or not a number.
        /// </summary>
        public double CarrierSize { get; set; }

        public double TotalConduitLength { get; set; }

        public double TotalWireLength { get; set; }

        /// <summary>
        /// Degrees.
        /// </summary>
        public double TotalConduitBendAngles { get; set; }

        /// <summary>
        /// Defaults to Conduit, the first enum member, for a record built without ExcelImporter.
        /// </summary>
        public CarrierType CarrierType { get; set; }

        /// <summary>
        /// The origin name as a node key (trimmed); null without an origin.
        /// </summary>
        public string OriginKey => EquipmentOrigin?.Trim();

        /// <summary>
        /// The destination name as a node key (trimmed); null without a destination.
        /// </summary>
        public string DestinationKey => EquipmentDestination?.Trim();
    }
}
