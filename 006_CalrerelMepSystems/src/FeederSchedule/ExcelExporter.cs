/*
 * Writes data from the loaded electrical project back into the feeder-schedule workbook it first
 * reads from. ExportFeederSchedule reads the sheet rows as Record objects, then runs three
 * preparation steps in a fixed order. The first may append records for connectors that have Revit
 * source information but no Excel source information. The second rebuilds conduit and wire totals
 * and status, and the third merges wire pull data. Each step registers the mapped columns it
 * touches under string keys, in one dictionary for existing rows and one for appended rows.
 * ExportRecords then turns every record into cells through ReadValue and hands them all to the
 * writer.
 */
using Calrerel.MepSystems.Excel;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Calrerel.MepSystems.FeederSchedule
{
    using Electrical.System;

    /// <summary>
    /// Holds no per-export state apart from the logger. Each export call builds its own importer,
    /// reader and writer, and all per-call state travels through the records list and the two
    /// column dictionaries passed between the private methods.
    /// </summary>
    public class ExcelExporter
    {
        #region private fields
        /// <summary>
        /// Used here for warning, info and debug messages and passed to the importer and writer;
        /// the constructor stores it as given, with no null check.
        /// </summary>
        private ILogger _logger; 
        /// <summary>
        /// Splits a RecordIndex of the form S[sheet]R[row] into its two parts and undoes the
        /// string.Format in AppendNewExcelRecordsForRevitOnlyItems. The first group is greedy, so
        /// for S[a]R[b]R[5] the sheet group takes "a]R[b" and the row group takes "5". It is static
        /// and compiled, so one instance serves every exporter.
        /// </summary>
        private static Regex recordIndexExpression = new Regex(@"^S\[(.*)\]R\[(.*)\]$", RegexOptions.Compiled);
        #endregion

        #region constructors
        public ExcelExporter(ILogger logger)
        {
            _logger = logger;
        }
        #endregion

        #region public methods
        /// <summary>
        /// The same path at excelFilePath is both read and written. The order of the three Prepare
        /// calls matters: rows appended by the first call are already in records when the other two
        /// loop over it, so they get totals and wire data through the same matching as existing
        /// rows. Each key is added to a given dictionary by only one step, so the Add calls in the
        /// later steps never collide with keys copied in by the first.
        /// </summary>
        public void ExportFeederSchedule(Project project, ExcelImportConfiguration configuration, string excelFilePath, ExcelExportConfiguration options)
        {
            if (project == null)
                throw new ArgumentNullException("project");
            if (configuration == null)
                throw new ArgumentNullException("configuration");
            if (string.IsNullOrEmpty(excelFilePath))
                throw new ArgumentNullException("excelFilePath");
            if (options == null)
                throw new ArgumentNullException("options");

            // Nothing is written to the file before ExportRecords; until then records are only
            // read and changed in memory.
            var excelImporter = new ExcelImporter(_logger);

            var map = configuration.WorksheetMap;

            // read the records from the spreadsheet
            var records = excelImporter.ReadFeederRecords(configuration.WorksheetMap, excelFilePath, rowStart: 0);

            // Both maps are keyed by the strings ReadValue switches on. The first drives writes to
            // rows already in the sheet. The second drives writes to appended rows, which also
            // receive the descriptive columns such as origin, destination and run ID.
            var updateExistingRecordsColumnMap = new Dictionary<string, ColumnHeader>();
            var updateNewRecordsColumnMap = new Dictionary<string, ColumnHeader>();

            PrepareNewRevitOnlyRecords(options, project, configuration, excelFilePath, map, records, updateExistingRecordsColumnMap, updateNewRecordsColumnMap);

            PrepareSummaryTotalsRecords(options, project, configuration, excelFilePath, map, records, updateExistingRecordsColumnMap, updateNewRecordsColumnMap);

            PrepareWirePullRecords(options, project, configuration, excelFilePath, map, records, updateExistingRecordsColumnMap, updateNewRecordsColumnMap);
            
            // Cells are produced only for registered columns, so any other column of the sheet
            // gets no cell data from this export.
            ExportRecords(records, updateExistingRecordsColumnMap, updateNewRecordsColumnMap, excelFilePath);
        }
        #endregion

        #region private implementation
        /// <summary>
        /// Appends rows only when the option is on and both the origin and destination equipment
        /// columns are mapped; every other column is included only when the worksheet map has a
        /// target for it. The columns are gathered in a local dictionary and copied into
        /// updateNewRecordsColumnMap only after a start row is found. A failed lookup therefore
        /// leaves neither new rows nor their descriptive columns behind, although the later steps
        /// still add their own keys.
        /// </summary>
        private void PrepareNewRevitOnlyRecords(ExcelExportConfiguration options, Project project, ExcelImportConfiguration configuration, string excelFilePath, WorksheetMap map, List<Record> records, Dictionary<string, ColumnHeader> updateExistingRecordsColumnMap, Dictionary<string, ColumnHeader> updateNewRecordsColumnMap)
        {
            // add new Revit-only connectors to the end of the workbook
            if (options.AppendNewRevitOnlyRows && map.EquipmentOriginMapping.Target != null && map.EquipmentDestinationMapping.Target != null)
            {
                // add columnIndexes to match configuration so it can be used with a FileWriter
                // added dynamically because the column may not be required if the user doesn't need them.
                var newRecordsColumnMap = new Dictionary<string, ColumnHeader>();
                // These keys are the same strings ReadValue switches on; renaming one on only one
                // side makes ReadValue throw ArgumentOutOfRangeException during export.
                newRecordsColumnMap.Add("EquipmentOriginColumn", map.EquipmentOriginMapping.Target);
                newRecordsColumnMap.Add("EquipmentDestinationColumn", map.EquipmentDestinationMapping.Target);
                if (map.RunIDMapping.Target != null) 
                    newRecordsColumnMap.Add("RunIDColumn", map.RunIDMapping.Target);
                if (map.OriginLocationMapping.Target != null) 
                    newRecordsColumnMap.Add("OriginLocationColumn", map.OriginLocationMapping.Target);
                if (map.DestinationLocationMapping.Target != null) 
                    newRecordsColumnMap.Add("DestinationLocationColumn", map.DestinationLocationMapping.Target);
                if (map.CarrierSizeMapping.Target != null) 
                    newRecordsColumnMap.Add("CarrierSizeColumn", map.CarrierSizeMapping.Target);
                if (map.CarrierTypeMapping.Target != null) 
                    newRecordsColumnMap.Add("CarrierTypeColumn", map.CarrierTypeMapping.Target);
                if (map.FeederSetsMapping.Target != null) 
                    newRecordsColumnMap.Add("FeederSetsColumn", map.FeederSetsMapping.Target);
                if (map.FeederTagMapping.Target != null) 
                    newRecordsColumnMap.Add("FeederTagColumn", map.FeederTagMapping.Target);
                if (map.EquipmentSizeMapping.Target != null) 
                    newRecordsColumnMap.Add("EquipmentSizeColumn", map.EquipmentSizeMapping.Target);
                if (map.InstallationTypeMapping.Target != null) 
                    newRecordsColumnMap.Add("InstallationTypeColumn", map.InstallationTypeMapping.Target);
                if (map.PanelAicRatingMapping.Target != null) 
                    newRecordsColumnMap.Add("PanelAicRatingColumn", map.PanelAicRatingMapping.Target);
                if (map.PanelFeedLocationMapping.Target != null) 
                    newRecordsColumnMap.Add("PanelFeedLocationColumn", map.PanelFeedLocationMapping.Target);
                if (map.PanelTypeMapping.Target != null) 
                    newRecordsColumnMap.Add("PanelTypeColumn", map.PanelTypeMapping.Target);
                if (map.VoltageMapping.Target != null)
                    newRecordsColumnMap.Add("VoltageColumn", map.VoltageMapping.Target);
                // Custom keys carry no "Column" suffix, matching the case labels in ReadValue.
                if (map.Custom1Mapping.Target != null)
                    newRecordsColumnMap.Add("Custom1", map.Custom1Mapping.Target);
                if (map.Custom2Mapping.Target != null)
                    newRecordsColumnMap.Add("Custom2", map.Custom2Mapping.Target);
                if (map.Custom3Mapping.Target != null)
                    newRecordsColumnMap.Add("Custom3", map.Custom3Mapping.Target);
                if (map.Custom4Mapping.Target != null)
                    newRecordsColumnMap.Add("Custom4", map.Custom4Mapping.Target);
                if (map.Custom5Mapping.Target != null)
                    newRecordsColumnMap.Add("Custom5", map.Custom5Mapping.Target);
                if (map.Custom6Mapping.Target != null)
                    newRecordsColumnMap.Add("Custom6", map.Custom6Mapping.Target);
                if (map.Custom7Mapping.Target != null)
                    newRecordsColumnMap.Add("Custom7", map.Custom7Mapping.Target);
                if (map.Custom8Mapping.Target != null)
                    newRecordsColumnMap.Add("Custom8", map.Custom8Mapping.Target);
                if (map.Custom9Mapping.Target != null)
                    newRecordsColumnMap.Add("Custom9", map.Custom9Mapping.Target);


                // Each ColumnHeader.ColumnIndex is shifted by one before it reaches the reader, so
                // index 4 becomes 5. BuildModifiedData applies the same shift to written cells, so
                // the search and the writes address the same column.
                var columnsToFind = newRecordsColumnMap.Values.Where(x => x != null).Select(x => x.ColumnIndex + 1).ToArray();

                int startingRowIndex;
                string sheetName;
                // Determines the sheet to write to and the row just after the last filled one,
                // looking only at the mapped columns, so appended rows land below the existing
                // data in those columns.
                if (TryReadNewRecordParameters(configuration, excelFilePath, columnsToFind, out startingRowIndex, out sheetName))
                {
                    // Uses the indexer rather than Add, so a repeated key would overwrite instead
                    // of throwing; at this point the dictionary is still empty because this step
                    // runs first.
                    foreach (var pair in newRecordsColumnMap)
                    {
                        updateNewRecordsColumnMap[pair.Key] = pair.Value;
                    }
                
                    // Rows are numbered upward from startingRowIndex, in the order the connectors
                    // are visited.
                    AppendNewExcelRecordsForRevitOnlyItems(records, project, sheetName, startingRowIndex);
                }
                else
                {
                    // Only a warning: the export continues and still updates existing rows and
                    // their registered columns.
                    _logger.WarnFormat("Could not determine parameters for the next new row in the Excel file '{0}'", excelFilePath);
                }
            }
        }

        /// <summary>
        /// Status is rewritten whenever its column is mapped, with no option flag, while each of
        /// the three totals needs both its option and a mapped column. Each selected column is
        /// registered for existing and new rows alike. For every record with matching connectors,
        /// the selected fields are reset and rebuilt from those connectors. Records without a match
        /// keep the values they were read with, and those values are still written back because the
        /// column is registered.
        /// </summary>
        private void PrepareSummaryTotalsRecords(ExcelExportConfiguration options, Project project, ExcelImportConfiguration configuration, string excelFilePath, WorksheetMap map, List<Record> records, Dictionary<string, ColumnHeader> updateExistingRecordsColumnMap, Dictionary<string, ColumnHeader> updateNewRecordsColumnMap)
        {
            // set total conduit length and angles if requested
            var updateTotalConduitBendAngles = options.SetTotalConduitBendAngles && map.TotalConduitBendAnglesMapping.Target != null;
            var updateTotalConduitLength = options.SetTotalConduitLength && map.TotalConduitLengthMapping.Target != null;
            var updateTotalWireLength = options.SetTotalWireLength && map.TotalWireLengthMapping.Target != null;
            var updateConnectorStatus = map.StatusMapping.Target != null;

            // Dictionary.Add throws on a duplicate key, so this method must run only once per pair
            // of maps; none of its keys appear among those copied in by
            // PrepareNewRevitOnlyRecords.
            if (updateTotalConduitBendAngles)
            {
                updateExistingRecordsColumnMap.Add("TotalConduitBendAnglesColumn", map.TotalConduitBendAnglesMapping.Target);
                updateNewRecordsColumnMap.Add("TotalConduitBendAnglesColumn", map.TotalConduitBendAnglesMapping.Target);
            }

            if (updateTotalConduitLength)
            {
                updateExistingRecordsColumnMap.Add("TotalConduitLengthColumn", map.TotalConduitLengthMapping.Target); 
                updateNewRecordsColumnMap.Add("TotalConduitLengthColumn", map.TotalConduitLengthMapping.Target); 
            }

            if (updateTotalWireLength)
            {
                updateExistingRecordsColumnMap.Add("TotalWireLengthColumn", map.TotalWireLengthMapping.Target); 
                updateNewRecordsColumnMap.Add("TotalWireLengthColumn", map.TotalWireLengthMapping.Target); 
            }

            if (updateConnectorStatus)
            {
                updateExistingRecordsColumnMap.Add("Status", map.StatusMapping.Target);
                updateNewRecordsColumnMap.Add("Status", map.StatusMapping.Target);
            }

            // With nothing selected, the records are not scanned at all.
            if (updateTotalConduitBendAngles || updateTotalConduitLength || updateTotalWireLength || updateConnectorStatus)
            {
                foreach (var record in records)
                {
                    // Matching needs non-empty origin and destination keys. When either is empty,
                    // FindConnectorRevitSourceInformation logs it at info level and returns an
                    // empty list, so the debug message below is logged too.
                    var sourceInformationConnectors = FindConnectorRevitSourceInformation(project, record);

                    // Fields are reset only when at least one connector matched. Resetting first
                    // makes the loop below a sum over the connectors instead of adding onto the
                    // value read from the sheet.
                    if (sourceInformationConnectors.Count > 0)
                    {
                        if (updateTotalConduitBendAngles)
                            record.TotalConduitBendAngles = 0;

                        if (updateTotalConduitLength)
                            record.TotalConduitLength = 0;

                        if (updateTotalWireLength)
                            record.TotalWireLength = 0;

                        if (updateConnectorStatus)
                            record.Status = string.Empty;

                        foreach (var sourceInformationConnector in sourceInformationConnectors)
                        {
                            if (updateTotalConduitBendAngles)
                            {
                                var totalBendAngle = sourceInformationConnector.TotalBendAngle;
                                // TotalBendAngle is converted from radians to degrees before
                                // summing: two connectors with π/2 each give 90 + 90 = 180.
                                record.TotalConduitBendAngles += (totalBendAngle * 180.0 / Math.PI);
                            }

                            if (updateTotalConduitLength)
                            {
                                var totalLength = sourceInformationConnector.TotalLength;
                                record.TotalConduitLength += totalLength;
                            }

                            if (updateTotalWireLength)
                            {
                                var totalWireLength = sourceInformationConnector.TotalWireLength(true);
                                record.TotalWireLength += totalWireLength;
                            }

                            if (updateConnectorStatus)
                            {
                                // The first connector's status is always taken because Status was
                                // just emptied. After that, a status not starting with "Valid"
                                // replaces the current one, while a "Valid…" status never replaces
                                // a non-empty one. Trace: "Valid" then "No conduit" gives "No
                                // conduit"; "No conduit" then "Valid" stays "No conduit"; two
                                // non-valid statuses leave the last one.
                                if (string.IsNullOrEmpty(record.Status) || !sourceInformationConnector.Status.StartsWith("Valid"))
                                    record.Status = sourceInformationConnector.Status;
                            }
                        }
                    }
                    else
                        _logger.DebugFormat("Could not find a connector with Revit source information between {0} and {1} for record {2}", record.OriginKey, record.DestinationKey, record.RecordIndex);
                }
            }
        }

        /// <summary>
        /// Wire data is merged rather than replaced: unlike the totals, record fields are never
        /// reset, so values already read from the sheet take part. Each of the four wire groups
        /// needs the option, a mapped wire database column, and all four of its own quantity, size,
        /// type and insulation columns. A group missing any of these is skipped entirely while the
        /// other groups still go ahead.
        /// </summary>
        private void PrepareWirePullRecords(ExcelExportConfiguration options, Project project, ExcelImportConfiguration configuration, string excelFilePath, WorksheetMap map, List<Record> records, Dictionary<string, ColumnHeader> updateExistingRecordsColumnMap, Dictionary<string, ColumnHeader> updateNewRecordsColumnMap)
        {
            var setModifiedWireQuantity = options.SetWirePullData &&
                                                map.WireDatabaseMapping.Target != null &&
                                                map.WireQuantityMapping.Target != null &&
                                                map.WireSizeMapping.Target != null &&
                                                map.WireTypeMapping.Target != null &&
                                                map.WireInsulationMapping.Target != null;

            var setModifiedPhaseWireQuantity = options.SetWirePullData &&
                                                map.WireDatabaseMapping.Target != null &&
                                                map.PhaseWireQuantityMapping.Target != null &&
                                                map.PhaseWireSizeMapping.Target != null &&
                                                map.PhaseWireTypeMapping.Target != null &&
                                                map.PhaseWireInsulationMapping.Target != null;

            var setModifiedNeutralWireQuantity = options.SetWirePullData &&
                                                    map.WireDatabaseMapping.Target != null &&
                                                    map.NeutralWireQuantityMapping.Target != null &&
                                                    map.NeutralWireSizeMapping.Target != null &&
                                                    map.NeutralWireTypeMapping.Target != null &&
                                                    map.NeutralWireInsulationMapping.Target != null;

            var setModifiedGroundQuantity = options.SetWirePullData &&
                                                    map.WireDatabaseMapping.Target != null &&
                                                    map.GroundQuantityMapping.Target != null &&
                                                    map.GroundSizeMapping.Target != null &&
                                                    map.GroundTypeMapping.Target != null &&
                                                    map.GroundInsulationMapping.Target != null;

            // The wire database column is registered once if any group is active, and the database
            // label is then written for every record.
            if (setModifiedPhaseWireQuantity || setModifiedNeutralWireQuantity || setModifiedGroundQuantity || setModifiedWireQuantity)
            {
                updateExistingRecordsColumnMap.Add("WireDatabaseColumn", map.WireDatabaseMapping.Target);
                updateNewRecordsColumnMap.Add("WireDatabaseColumn", map.WireDatabaseMapping.Target);
            }

            if (setModifiedWireQuantity)
            {
                updateExistingRecordsColumnMap.Add("WireQuantityColumn", map.WireQuantityMapping.Target);
                updateExistingRecordsColumnMap.Add("WireSizeColumn", map.WireSizeMapping.Target);
                updateExistingRecordsColumnMap.Add("WireTypeColumn", map.WireTypeMapping.Target);
                updateExistingRecordsColumnMap.Add("WireInsulationColumn", map.WireInsulationMapping.Target);

                updateNewRecordsColumnMap.Add("WireQuantityColumn", map.WireQuantityMapping.Target);
                updateNewRecordsColumnMap.Add("WireSizeColumn", map.WireSizeMapping.Target);
                updateNewRecordsColumnMap.Add("WireTypeColumn", map.WireTypeMapping.Target);
                updateNewRecordsColumnMap.Add("WireInsulationColumn", map.WireInsulationMapping.Target);
            }

            if (setModifiedPhaseWireQuantity)
            {
                updateExistingRecordsColumnMap.Add("PhaseWireQuantityColumn", map.PhaseWireQuantityMapping.Target);
                updateExistingRecordsColumnMap.Add("PhaseWireSizeColumn", map.PhaseWireSizeMapping.Target);
                updateExistingRecordsColumnMap.Add("PhaseWireTypeColumn", map.PhaseWireTypeMapping.Target);
                updateExistingRecordsColumnMap.Add("PhaseWireInsulationColumn", map.PhaseWireInsulationMapping.Target);

                updateNewRecordsColumnMap.Add("PhaseWireQuantityColumn", map.PhaseWireQuantityMapping.Target);
                updateNewRecordsColumnMap.Add("PhaseWireSizeColumn", map.PhaseWireSizeMapping.Target);
                updateNewRecordsColumnMap.Add("PhaseWireTypeColumn", map.PhaseWireTypeMapping.Target);
                updateNewRecordsColumnMap.Add("PhaseWireInsulationColumn", map.PhaseWireInsulationMapping.Target);
            }

            if (setModifiedNeutralWireQuantity)
            {
                updateExistingRecordsColumnMap.Add("NeutralWireQuantityColumn", map.NeutralWireQuantityMapping.Target);
                updateExistingRecordsColumnMap.Add("NeutralWireSizeColumn", map.NeutralWireSizeMapping.Target);
                updateExistingRecordsColumnMap.Add("NeutralWireTypeColumn", map.NeutralWireTypeMapping.Target);
                updateExistingRecordsColumnMap.Add("NeutralWireInsulationColumn", map.NeutralWireInsulationMapping.Target);

                updateNewRecordsColumnMap.Add("NeutralWireQuantityColumn", map.NeutralWireQuantityMapping.Target);
                updateNewRecordsColumnMap.Add("NeutralWireSizeColumn", map.NeutralWireSizeMapping.Target);
                updateNewRecordsColumnMap.Add("NeutralWireTypeColumn", map.NeutralWireTypeMapping.Target);
                updateNewRecordsColumnMap.Add("NeutralWireInsulationColumn", map.NeutralWireInsulationMapping.Target);
            }

            if (setModifiedGroundQuantity)
            {
                updateExistingRecordsColumnMap.Add("GroundQuantityColumn", map.GroundQuantityMapping.Target);
                updateExistingRecordsColumnMap.Add("GroundSizeColumn", map.GroundSizeMapping.Target);
                updateExistingRecordsColumnMap.Add("GroundTypeColumn", map.GroundTypeMapping.Target);
                updateExistingRecordsColumnMap.Add("GroundInsulationColumn", map.GroundInsulationMapping.Target);

                updateNewRecordsColumnMap.Add("GroundQuantityColumn", map.GroundQuantityMapping.Target);
                updateNewRecordsColumnMap.Add("GroundSizeColumn", map.GroundSizeMapping.Target);
                updateNewRecordsColumnMap.Add("GroundTypeColumn", map.GroundTypeMapping.Target);
                updateNewRecordsColumnMap.Add("GroundInsulationColumn", map.GroundInsulationMapping.Target);
            }

            if (setModifiedPhaseWireQuantity || setModifiedNeutralWireQuantity || setModifiedGroundQuantity || setModifiedWireQuantity)
            {
                foreach (var record in records)
                {
                    var sourceInformationConnectors = FindConnectorRevitSourceInformation(project, record);

                    if (sourceInformationConnectors.Count > 0)
                    {
                        foreach (var sourceInformationConnector in sourceInformationConnectors)
                        {
                            // The first non-empty database label wins. Once the record has one,
                            // whether from the sheet or an earlier connector, later connectors
                            // can't change it.
                            if (string.IsNullOrEmpty(record.WireDatabaseLabel) && !string.IsNullOrEmpty(sourceInformationConnector.WireDatabaseLabel))
                                record.WireDatabaseLabel = sourceInformationConnector.WireDatabaseLabel;

                            if (setModifiedWireQuantity)
                            {
                                if (string.IsNullOrEmpty(record.WireDatabaseLabel) && !string.IsNullOrEmpty(sourceInformationConnector.WireDatabaseLabel))
                                    record.WireDatabaseLabel = sourceInformationConnector.WireDatabaseLabel;

                                // Quantities keep the largest value seen, including the one read
                                // from the sheet. A sheet value of 3 with connectors giving 4 and
                                // 2 ends as 4, and a sheet value of 6 stays 6.
                                if (sourceInformationConnector.WireQuantity > record.WireQuantity)
                                    record.WireQuantity = sourceInformationConnector.WireQuantity;

                                // Size labels, types and insulation follow the same
                                // first-non-empty rule as the database label, so a value already
                                // typed in the sheet is kept.
                                if (string.IsNullOrEmpty(record.WireSizeLabel) && !string.IsNullOrEmpty(sourceInformationConnector.WireSizeLabel))
                                    record.WireSizeLabel = sourceInformationConnector.WireSizeLabel;

                                if (string.IsNullOrEmpty(record.WireType) && !string.IsNullOrEmpty(sourceInformationConnector.WireType))
                                    record.WireType = sourceInformationConnector.WireType;

                                if (string.IsNullOrEmpty(record.WireInsulation) && !string.IsNullOrEmpty(sourceInformationConnector.WireInsulation))
                                    record.WireInsulation = sourceInformationConnector.WireInsulation;
                            }

                            // The phase, neutral and ground groups apply the same largest-quantity
                            // and fill-if-empty rules to their own fields.
                            if (setModifiedPhaseWireQuantity)
                            {
                                if (sourceInformationConnector.PhaseWireQuantity > record.PhaseWireQuantity)
                                    record.PhaseWireQuantity = sourceInformationConnector.PhaseWireQuantity;

                                if (string.IsNullOrEmpty(record.PhaseWireSizeLabel) && !string.IsNullOrEmpty(sourceInformationConnector.PhaseWireSizeLabel))
                                    record.PhaseWireSizeLabel = sourceInformationConnector.PhaseWireSizeLabel;

                                if (string.IsNullOrEmpty(record.PhaseWireType) && !string.IsNullOrEmpty(sourceInformationConnector.PhaseWireType))
                                    record.PhaseWireType = sourceInformationConnector.PhaseWireType;

                                if (string.IsNullOrEmpty(record.PhaseWireInsulation) && !string.IsNullOrEmpty(sourceInformationConnector.PhaseWireInsulation))
                                    record.PhaseWireInsulation = sourceInformationConnector.PhaseWireInsulation;
                            }

                            if (setModifiedNeutralWireQuantity)
                            {
                                if (sourceInformationConnector.NeutralWireQuantity > record.NeutralWireQuantity)
                                    record.NeutralWireQuantity = sourceInformationConnector.NeutralWireQuantity;

                                if (string.IsNullOrEmpty(record.NeutralWireSizeLabel) && !string.IsNullOrEmpty(sourceInformationConnector.NeutralWireSizeLabel))
                                    record.NeutralWireSizeLabel = sourceInformationConnector.NeutralWireSizeLabel;

                                if (string.IsNullOrEmpty(record.NeutralWireType) && !string.IsNullOrEmpty(sourceInformationConnector.NeutralWireType))
                                    record.NeutralWireType = sourceInformationConnector.NeutralWireType;

                                if (string.IsNullOrEmpty(record.NeutralWireInsulation) && !string.IsNullOrEmpty(sourceInformationConnector.NeutralWireInsulation))
                                    record.NeutralWireInsulation = sourceInformationConnector.NeutralWireInsulation;
                            }

                            if (setModifiedGroundQuantity)
                            {
                                if (sourceInformationConnector.GroundQuantity > record.GroundQuantity)
                                    record.GroundQuantity = sourceInformationConnector.GroundQuantity;

                                if (string.IsNullOrEmpty(record.GroundSizeLabel) && !string.IsNullOrEmpty(sourceInformationConnector.GroundSizeLabel))
                                    record.GroundSizeLabel = sourceInformationConnector.GroundSizeLabel;

                                if (string.IsNullOrEmpty(record.GroundType) && !string.IsNullOrEmpty(sourceInformationConnector.GroundType))
                                    record.GroundType = sourceInformationConnector.GroundType;

                                if (string.IsNullOrEmpty(record.GroundInsulation) && !string.IsNullOrEmpty(sourceInformationConnector.GroundInsulation))
                                    record.GroundInsulation = sourceInformationConnector.GroundInsulation;
                            }
                        }
                    }
                    else
                        _logger.DebugFormat("Could not find a connector with Revit source information between {0} and {1} for record {2}", record.OriginKey, record.DestinationKey, record.RecordIndex);
                }
            }
        }

        /// <summary>
        /// Chooses the target sheet and the first row to write. Returns false only when no sheet
        /// name results, such as an empty name in the map, or a workbook with no sheets when all
        /// sheets are selected. In that case startingRowIndex is 0 and worksheetName is null or
        /// empty.
        /// </summary>
        private bool TryReadNewRecordParameters(ExcelImportConfiguration configuration, string excelFilePath, int[] columnIndices, out int startingRowIndex, out string worksheetName)
        {
             // Out parameters must be assigned on every path; this is the value left on the false
             // path.
             startingRowIndex = 0;

            var excelDataReader = new ExcelDocumentReader();

            // The "<Select All>" value means no single sheet was chosen, so new rows go to the
            // first sheet name the reader returns.
            if (configuration.WorksheetMap.WorksheetName != "<Select All>")
            {
                worksheetName = configuration.WorksheetMap.WorksheetName;
            }
            else
            {
                // what's the name of the first sheet
                worksheetName = excelDataReader.ReadWorksheetNames(excelFilePath).FirstOrDefault();
            }

            if (!string.IsNullOrEmpty(worksheetName))
            {
                // Passes the map's header row count and first header row together with the
                // one-based column numbers. The increment below turns the last filled row into the
                // first free one, so a returned 12 becomes 13.
                startingRowIndex = excelDataReader.GetLastNonEmptyRowIndex(excelFilePath, worksheetName,
                                                                            numHeadersRows: configuration.WorksheetMap.ColumnHeaderRowCount,
                                                                            firstHeaderRowIndex: configuration.WorksheetMap.ColumnHeaderStartRow,
                                                                            columnIndices);
                // Move down one row index to where we want to start writing
                startingRowIndex++;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds only connectors with no Excel source information and both ends set, and skips any
        /// whose origin or destination name Project.IsJBoxName accepts. Each row is built from the
        /// connector's first Revit source information entry. A connector whose first entry is
        /// absent or not a SourceInformationConnector is skipped without using up a row number.
        /// </summary>
        private void AppendNewExcelRecordsForRevitOnlyItems(List<Record> records, Project project, string sheetName, int startingRowIndex)
        {
            // Row numbers follow the order in which Values yields the connectors.
            foreach (var equipmentConnector in project.AllEquipmentConnectors.Values.Where(x => !x.SourceInfoContainsExcel &&
                                                                                            x.Origin != null &&
                                                                                            x.Destination != null &&
                                                                                            !Calrerel.MepSystems.Electrical.System.Project.IsJBoxName(x.Origin.Name) &&
                                                                                            !Calrerel.MepSystems.Electrical.System.Project.IsJBoxName(x.Destination.Name)))
            {
                // Only the first entry feeds the new row even when a connector has several; the
                // totals and wire steps later consult all matching entries.
                var sourceInformationConnector = equipmentConnector.RevitSourceInformation.FirstOrDefault() as SourceInformationConnector;

                if (sourceInformationConnector != null)
                {
                    // The post-increment gives each record the current row and then advances it:
                    // with sheet "Feeders" and start 13, successive records get S[Feeders]R[13]
                    // and S[Feeders]R[14], which recordIndexExpression parses back. IsNew routes
                    // the record to updateNewRecordsColumnMap at export. A missing Location yields
                    // an empty room string. CarrierSize is rounded to four places, so 1.23456789
                    // becomes 1.2346.
                    var record = new Record()
                    {
                        RecordIndex = string.Format("S[{0}]R[{1}]", sheetName, startingRowIndex++),
                        IsNew = true,
                        
                        // header
                        RunID = sourceInformationConnector.RunID,
                        EquipmentOrigin = equipmentConnector.Origin.Name,
                        OriginLocation = equipmentConnector.Origin.Location != null ? equipmentConnector.Origin.Location.Room : string.Empty,
                        EquipmentDestination = equipmentConnector.Destination.Name,
                        DestinationLocation = equipmentConnector.Destination.Location != null ? equipmentConnector.Destination.Location.Room : string.Empty,

                        CarrierSize = Math.Round(sourceInformationConnector.CarrierSize, 4),  // writer has little control over output format
                        CarrierType = sourceInformationConnector.CarrierType,
                        CarrierTypeString = sourceInformationConnector.CarrierTypeString,
                        Custom1 = sourceInformationConnector.Custom1,
                        Custom2 = sourceInformationConnector.Custom2,
                        Custom3 = sourceInformationConnector.Custom3,
                        Custom4 = sourceInformationConnector.Custom4,
                        Custom5 = sourceInformationConnector.Custom5,
                        Custom6 = sourceInformationConnector.Custom6,
                        Custom7 = sourceInformationConnector.Custom7,
                        Custom8 = sourceInformationConnector.Custom8,
                        Custom9 = sourceInformationConnector.Custom9,
                        EquipmentSizeLabel = sourceInformationConnector.EquipmentSizeLabel,
                        FeederSets = sourceInformationConnector.FeederSets,
                        FeederTag = sourceInformationConnector.FeederTag,
                        InstallationType = sourceInformationConnector.InstallationType,
                        PanelAicRating = sourceInformationConnector.PanelAicRating,
                        PanelFeedLocation = sourceInformationConnector.PanelFeedLocation,
                        PanelType = sourceInformationConnector.PanelType,
                        Voltage = sourceInformationConnector.Voltage,

                        // wires
                        WireDatabaseLabel = sourceInformationConnector.WireDatabaseLabel,
                        WireInsulation = sourceInformationConnector.WireInsulation,
                        WireQuantity = sourceInformationConnector.WireQuantity,
                        WireSizeLabel = sourceInformationConnector.WireSizeLabel,
                        WireType = sourceInformationConnector.WireType,

                        PhaseWireInsulation = sourceInformationConnector.PhaseWireInsulation,
                        PhaseWireQuantity = sourceInformationConnector.PhaseWireQuantity,
                        PhaseWireSizeLabel = sourceInformationConnector.PhaseWireSizeLabel,

                        NeutralWireInsulation = sourceInformationConnector.NeutralWireInsulation,
                        NeutralWireQuantity = sourceInformationConnector.NeutralWireQuantity,
                        NeutralWireSizeLabel = sourceInformationConnector.NeutralWireSizeLabel,

                        GroundInsulation = sourceInformationConnector.GroundInsulation,
                        GroundQuantity = sourceInformationConnector.GroundQuantity,
                        GroundSizeLabel = sourceInformationConnector.GroundSizeLabel,
                        GroundType = sourceInformationConnector.GroundType
                    };

                    records.Add(record);
                }
            }
        }
        
        /// <summary>
        /// Builds the cells of all records before calling the writer once for the whole list. An
        /// exception while building therefore stops the export before anything is written.
        /// </summary>
        private void ExportRecords(List<Record> records, Dictionary<string, ColumnHeader> updateExistingRecordsColumnMap, Dictionary<string, ColumnHeader> updateNewRecordsColumnMap, string excelFilePath)
        {
            var columnMapper = new ColumnHeaderMapper();
            var modifiedValues = new List<ExcelCellData>();

            foreach (var record in records)
            {
                var modifiedData = BuildModifiedData(record, updateExistingRecordsColumnMap, updateNewRecordsColumnMap);
                modifiedValues.AddRange(modifiedData);
            }

            var excelWriter = new ExcelDocumentWriter(_logger);
            excelWriter.WriteDataToWorkbook(excelFilePath, modifiedValues, hasHeaderRow: false);
        }

        /// <summary>
        /// Produces one cell for each registered column of the record. The cell goes at the sheet
        /// and row parsed from the record's RecordIndex, in the column at the header's index plus
        /// one. A record whose RecordIndex doesn't parse gets no cells at all, and a key whose
        /// ColumnHeader is null is skipped.
        /// </summary>
        private List<ExcelCellData> BuildModifiedData(Record record, Dictionary<string, ColumnHeader> updateExistingRecordsColumnMap, Dictionary<string, ColumnHeader> updateNewRecordsColumnMap)
        {
            var modifiedValues = new List<ExcelCellData>();
            
            // Existing rows get only the totals, status and wire columns; appended rows also get
            // the descriptive columns collected in PrepareNewRevitOnlyRecords.
            var activeUpdates = updateExistingRecordsColumnMap;
            if (record.IsNew)
                activeUpdates = updateNewRecordsColumnMap;

            foreach (var columnKey in activeUpdates.Keys)
            {
                string worksheetName;
                UInt32 rowNumber;
                // The parse result doesn't depend on columnKey, so every iteration yields the same
                // sheet and row for this record.
                if (TryParseRecordIndex(record, out worksheetName, out rowNumber))
                {
                    var columnHeader = activeUpdates[columnKey];

                    if (columnHeader != null)
                    {
                        // Throws for a key without a case; every key added by the three Prepare
                        // methods has one.
                        var modifiedValue = ReadValue(record, columnKey);

                        // The +1 matches the shift used for columnsToFind; the row number is taken
                        // unchanged from RecordIndex.
                        var cell = new ExcelCellData()
                        {
                            ColumnNumber = columnHeader.ColumnIndex + 1,
                            Data = modifiedValue,
                            RowIndex = rowNumber,
                            WorksheetName = worksheetName
                        };

                        modifiedValues.Add(cell);
                    }
                }
            }

            return modifiedValues;
        }

        /// <summary>
        /// Maps each registered column key to the record property written for it. The value is
        /// returned as object, so numbers and strings reach the writer with their own types.
        /// </summary>
        private object ReadValue(Record record, string columnKey)
        {
            switch (columnKey)
            {
                case "RunIDColumn":
                    return record.RunID;

                case "EquipmentOriginColumn": 
                    return record.EquipmentOrigin;

                case "OriginLocationColumn": 
                    return record.OriginLocation;

                case "EquipmentDestinationColumn": 
                    return record.EquipmentDestination;

                case "DestinationLocationColumn": 
                    return record.DestinationLocation;

                case "EquipmentSizeColumn": 
                    return record.EquipmentSizeLabel;

                case "PanelTypeColumn": 
                    return record.PanelType;

                case "VoltageColumn": 
                    return record.Voltage;

                case "PanelAicRatingColumn":
                    return record.PanelAicRating;

                case "PanelFeedLocationColumn":
                    return record.PanelFeedLocation;

                case "FeederTagColumn": 
                    return record.FeederTag;

                case "FeederSetsColumn": 
                    return record.FeederSets;

                case "CarrierSizeColumn": 
                    return record.CarrierSize;

                // The carrier type column receives CarrierTypeString, not CarrierType, although
                // appended records set both.
                case "CarrierTypeColumn": 
                    return record.CarrierTypeString;

                case "WireDatabaseColumn":
                    return record.WireDatabaseLabel;

                case "WireQuantityColumn": 
                    return record.WireQuantity;

                case "WireSizeColumn": 
                    return record.WireSizeLabel;

                case "WireTypeColumn": 
                    return record.WireType;

                case "WireInsulationColumn": 
                    return record.WireInsulation;

                case "PhaseWireQuantityColumn": 
                    return record.PhaseWireQuantity;

                case "PhaseWireSizeColumn": 
                    return record.PhaseWireSizeLabel;

                case "PhaseWireTypeColumn": 
                    return record.PhaseWireType;

                case "PhaseWireInsulationColumn": 
                    return record.PhaseWireInsulation;

                case "NeutralWireQuantityColumn": 
                    return record.NeutralWireQuantity;

                case "NeutralWireSizeColumn": 
                    return record.NeutralWireSizeLabel;

                case "NeutralWireTypeColumn": 
                    return record.NeutralWireType;

                case "NeutralWireInsulationColumn": 
                    return record.NeutralWireInsulation;

                case "GroundQuantityColumn": 
                    return record.GroundQuantity;

                case "GroundSizeColumn": 
                    return record.GroundSizeLabel;

                case "GroundTypeColumn": 
                    return record.GroundType;

                case "GroundInsulationColumn": 
                    return record.GroundInsulation;

                case "InstallationTypeColumn": 
                    return record.InstallationType;

                case "TotalConduitLengthColumn": 
                    return record.TotalConduitLength;

                case "TotalWireLengthColumn": 
                    return record.TotalWireLength;

                case "TotalConduitBendAnglesColumn": 
                    return record.TotalConduitBendAngles;

                case "Status": 
                    return record.Status;

                case "Custom1": 
                    return record.Custom1;

                case "Custom2": 
                    return record.Custom2;

                case "Custom3": 
                    return record.Custom3;

                case "Custom4": 
                    return record.Custom4;

                case "Custom5": 
                    return record.Custom5;

                case "Custom6": 
                    return record.Custom6;

                case "Custom7": 
                    return record.Custom7;

                case "Custom8": 
                    return record.Custom8;

                case "Custom9": 
                    return record.Custom9;

                default:
                    // Reached only for a key with no case here. Because ExportRecords builds every
                    // cell first, this exception ends the export before the writer is called.
                    throw new ArgumentOutOfRangeException("Unexpected columnKey passed to ExcelExporter.ReadValue(): " + columnKey);
            }
        }

        /// <summary>
        /// Recovers the sheet name and row from an index such as S[Feeders]R[13], giving "Feeders"
        /// and 13. Returns false when the text doesn't fit the pattern or the row part isn't an
        /// integer within UInt32 range, for example R[-1] or R[x]; worksheetName may still be set
        /// in that case.
        /// </summary>
        private bool TryParseRecordIndex(Record record, out string worksheetName, out UInt32 rowNumber)
        {
            worksheetName = null;
            rowNumber = 0;

            var match = recordIndexExpression.Match(record.RecordIndex);

            // Text that doesn't match ends in false, either here or at TryParse below, whose input
            // is then empty.
            if (match.Groups.Count == 3)
            {
                worksheetName = match.Groups[1].Value;

                if (UInt32.TryParse(match.Groups[2].Value, out rowNumber))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Collects every SourceInformationConnector entry from connectors whose OriginKey and
        /// DestinationKey equal the record's, compared as exact strings and in that direction only,
        /// so a record from A to B doesn't match a connector from B to A. Every connector is
        /// scanned for each record. When the record has a RunID, only entries with the same RunID
        /// are kept; with an empty RunID, every entry of the matching connectors is kept.
        /// </summary>
        private List<SourceInformationConnector> FindConnectorRevitSourceInformation(Project project, Record record)
        {
            var sourceInformationConnectors = new List<SourceInformationConnector>();
            var runID = record.RunID;
            var recordOriginKey = record.OriginKey;
            var recordDestinationKey = record.DestinationKey;

            // With either key empty, the method logs which key is empty and returns an empty list
            // without scanning.
            if (!string.IsNullOrEmpty(recordOriginKey) && !string.IsNullOrEmpty(recordDestinationKey))
            {
                foreach (var equipmentConnector in project.AllEquipmentConnectors.Values)
                {
                    if (equipmentConnector.OriginKey == recordOriginKey && equipmentConnector.DestinationKey == recordDestinationKey)
                    {
                        foreach (var sourceInformation in equipmentConnector.RevitSourceInformation)
                        {
                            // Entries of other source information types are ignored.
                            var rsic = sourceInformation as SourceInformationConnector;
                            if (rsic != null)
                            {
                                if (string.IsNullOrEmpty(runID) || rsic.RunID == runID)
                                    sourceInformationConnectors.Add(rsic);
                            }
                        }
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(recordOriginKey))
                    _logger.InfoFormat("Empty origin key for record {0}.", record.RecordIndex);

                if (string.IsNullOrEmpty(recordDestinationKey))
                    _logger.InfoFormat("Empty destination key for record {0}.", record.RecordIndex);
            }

            // The list is never null; callers use Count to tell matched records from unmatched
            // ones.
            return sourceInformationConnectors;
        }
        #endregion
    }
}
