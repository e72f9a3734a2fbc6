using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calrerel.MepSystems.Excel;
using Calrerel.MepSystems.Logging;

namespace Calrerel.MepSystems.FeederSchedule
{
    /// <summary>
    /// Reads feeder records from a feeder-schedule workbook through a WorksheetMap.
    /// </summary>
    public class ExcelImporter
    {
        private ILogger _logger;

        public ExcelImporter(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// One record per data row of the mapped worksheet (every worksheet for
        /// WorksheetMap.ALL_WORKSHEETS). Data rows start below the header rows, after rowStart
        /// further rows. Rows with no value in any mapped column are skipped. A worksheet the
        /// workbook lacks is logged and gives no records. RecordIndex holds the worksheet and its
        /// 1-based row.
        /// </summary>
        public List<Record> ReadFeederRecords(WorksheetMap map, string excelFilePath, int rowStart)
        {
            var records = new List<Record>();
            var reader = new ExcelDocumentReader();
            var workbookSheets = reader.ReadWorksheetNames(excelFilePath);

            // With ALL_WORKSHEETS every sheet the workbook reports is read, in that order;
            // otherwise only the named sheet, which is checked against the workbook below.
            var sheets = map.WorksheetName == WorksheetMap.ALL_WORKSHEETS ? workbookSheets : new List<string>() { map.WorksheetName };

            // The mapped columns (1-based) by mapping key; unmapped fields are left out.
            var columns = new Dictionary<string, int>();
            foreach (var property in typeof(WorksheetMap).GetProperties().Where(x => x.PropertyType == typeof(Mapping)))
            {
                var mapping = (Mapping)property.GetValue(map, null);
                if (mapping != null && mapping.HasTarget)
                {
                    // ColumnHeader indexes are zero-based while the cell lookup takes 1-based
                    // columns, so column A (index 0) is read as column 1.
                    columns[property.Name] = mapping.Target.ColumnIndex + 1;
                }
            }

            foreach (var sheet in sheets)
            {
                // This can only fail for a single named sheet, since ALL_WORKSHEETS takes its
                // names from the workbook; the sheet is skipped rather than ending the read.
                if (!workbookSheets.Contains(sheet))
                {
                    _logger.WarnFormat("The worksheet '{0}' does not exist in '{1}'.", sheet, excelFilePath);
                    continue;
                }

                var cells = reader.ReadWorksheetCells(excelFilePath, sheet);
                // A header starting at row 2 and spanning 1 row, with rowStart 0, gives first data
                // row 3. Math.Max keeps the sum at least 1 before the cast to uint, so a zero or
                // negative sum starts at row 1.
                uint firstRow = (uint)Math.Max(map.ColumnHeaderStartRow + map.ColumnHeaderRowCount + rowStart, 1);

                // Only rows present in the cell data are visited, in ascending order, so records
                // follow the worksheet order.
                foreach (var row in cells.Keys.Where(x => x >= firstRow).OrderBy(x => x))
                {
                    var values = columns.ToDictionary(x => x.Key, x => ExcelDocumentReader.CellText(cells, row, x.Value));
                    // With no mapped columns the dictionary is empty, All returns true, and no row
                    // gives a record.
                    if (values.Values.All(string.IsNullOrEmpty))
                    {
                        continue;
                    }

                    records.Add(CreateRecord(values, sheet, row));
                }
            }

            return records;
        }

        private static Record CreateRecord(Dictionary<string, string> values, string sheet, uint row)
        {
            // Keys are WorksheetMap property names; a field absent from values because it is
            // unmapped reads as empty text.
            Func<string, string> text = key => values.ContainsKey(key) ? values[key] : string.Empty;

            // Sheet "Feeders", row 12 gives RecordIndex "S[Feeders]R[12]". IsNew and
            // SourceDocumentIndex are not set here and keep their defaults.
            var record = new Record()
            {
                RecordIndex = string.Format("S[{0}]R[{1}]", sheet, row),
                RunID = text("RunIDMapping"),
                EquipmentOrigin = text("EquipmentOriginMapping"),
                OriginLocation = text("OriginLocationMapping"),
                EquipmentDestination = text("EquipmentDestinationMapping"),
                DestinationLocation = text("DestinationLocationMapping"),
                EquipmentSizeLabel = text("EquipmentSizeMapping"),
                PanelType = text("PanelTypeMapping"),
                Voltage = text("VoltageMapping"),
                PanelAicRating = text("PanelAicRatingMapping"),
                PanelFeedLocation = text("PanelFeedLocationMapping"),
                FeederTag = text("FeederTagMapping"),
                FeederSets = ToInt(text("FeederSetsMapping")),
                CarrierSize = ToDouble(text("CarrierSizeMapping")),
                CarrierTypeString = text("CarrierTypeMapping"),
                WireDatabaseLabel = text("WireDatabaseMapping"),
                WireQuantity = ToInt(text("WireQuantityMapping")),
                WireSizeLabel = text("WireSizeMapping"),
                WireType = text("WireTypeMapping"),
                WireInsulation = text("WireInsulationMapping"),
                PhaseWireQuantity = ToInt(text("PhaseWireQuantityMapping")),
                PhaseWireSizeLabel = text("PhaseWireSizeMapping"),
                PhaseWireType = text("PhaseWireTypeMapping"),
                PhaseWireInsulation = text("PhaseWireInsulationMapping"),
                NeutralWireQuantity = ToInt(text("NeutralWireQuantityMapping")),
                NeutralWireSizeLabel = text("NeutralWireSizeMapping"),
                NeutralWireType = text("NeutralWireTypeMapping"),
                NeutralWireInsulation = text("NeutralWireInsulationMapping"),
                GroundQuantity = ToInt(text("GroundQuantityMapping")),
                GroundSizeLabel = text("GroundSizeMapping"),
                GroundType = text("GroundTypeMapping"),
                GroundInsulation = text("GroundInsulationMapping"),
                InstallationType = text("InstallationTypeMapping"),
                TotalConduitLength = ToDouble(text("TotalConduitLengthMapping")),
                TotalWireLength = ToDouble(text("TotalWireLengthMapping")),
                TotalConduitBendAngles = ToDouble(text("TotalConduitBendAnglesMapping")),
                Status = text("StatusMapping"),
                Custom1 = text("Custom1Mapping"),
                Custom2 = text("Custom2Mapping"),
                Custom3 = text("Custom3Mapping"),
                Custom4 = text("Custom4Mapping"),
                Custom5 = text("Custom5Mapping"),
                Custom6 = text("Custom6Mapping"),
                Custom7 = text("Custom7Mapping"),
                Custom8 = text("Custom8Mapping"),
                Custom9 = text("Custom9Mapping")
            };

            // Flexible conduit is told by its name ("Flex", "FMC", "LFMC", ...); anything else is rigid conduit.
            string carrier = record.CarrierTypeString.ToUpperInvariant();
            // For example "lfmc" becomes "LFMC" and matches "FMC"; an empty carrier cell matches
            // neither and gives Conduit.
            record.CarrierType = carrier.Contains("FLEX") || carrier.Contains("FMC") ? CarrierType.FlexConduit : CarrierType.Conduit;

            return record;
        }

        /// <summary>
        /// Parses as a double in the invariant culture, so "1,200" fails and gives 0, then rounds
        /// with Math.Round's to-even default: "2.5" gives 2, "3.5" gives 4. Empty or non-numeric
        /// text gives 0.
        /// </summary>
        private static int ToInt(string value)
        {
            double number;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (int)Math.Round(number) : 0;
        }

        /// <summary>
        /// Same parsing as ToInt without rounding; a blank cell gives 0.0, the same as a real zero.
        /// </summary>
        private static double ToDouble(string value)
        {
            double number;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0.0;
        }
    }
}
