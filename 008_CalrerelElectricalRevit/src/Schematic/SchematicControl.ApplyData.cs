/*
 * Turns computed feeder-schedule data into pending Revit parameter updates for the elements and
 * conduit runs behind a schematic connector. GetDataToApplyToRevitUniqueHandles resolves each
 * unique id to an element and, if asked, walks the element's conduit runs. It sends every
 * worksheet column mapping through GetDataToApplyFeederScheduleWorksheetMapParameterValue.
 * GetDataToApplyTotalsToRevitUniqueHandles does the same for the solver totals and status, using
 * the two small helpers at the end. Both routes hand their values to AddUpdateData on the shared
 * ElementParameterUpdateManager instance instead of setting parameters directly, and both take a
 * caller-owned list of processed conduit run ids so that runs shared by several elements are not
 * filled repeatedly.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Electrical.Revit.Caches;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.Revit.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ElectricalSystem = Calrerel.MepSystems.Electrical.System;

namespace Calrerel.Electrical.Revit.Schematic
{
    public partial class SchematicControl : INotifyPropertyChanged
    {
        #region Methods - Apply Data

        /// <summary>
        /// Creates a list of data that will be applied from this connector, for each Revit element.
        /// </summary>
        /// <param name="doc">The document to look for Revit Unique Handles in, when getting this connector's totals.</param>
        /// <param name="RevitUniqueHandles">The list of Revit Unique Handles associated with this connector.</param>
        /// <param name="sourceInformation">The source information associated with this data.</param>
        /// <param name="equipment">The electrical equipment that contains this connector.</param>
        /// <param name="configuration">The export format's configuration.</param>
        /// <param name="conduitRunIdsProcessed">A list of conduit run element ids that have already been processed in this list.</param>
        /// <param name="bApplyToConduitRuns">Whether or not to apply parameter data to the conduit run.</param>
        private void GetDataToApplyToRevitUniqueHandles(Document doc, List<string> RevitUniqueHandles, ElectricalSystem.SourceInformationBase sourceInformation, ElectricalSystem.EquipmentBase equipment, ExcelImportConfiguration configuration, ref List<ElementId> conduitRunIdsProcessed, bool bApplyToConduitRuns, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            // The singleton is fetched once and passed to every helper call below, so all updates
            // collected by this method go to the same manager.
            ElementParameterUpdateManager dataManager = ElementParameterUpdateManager.Instance;
            // With no configuration there is no worksheet map to read column mappings from, so the
            // method does nothing and leaves the processed-run list untouched.
            if (configuration != null)
            {
                // Each handle is a Revit unique id string. Duplicates in the list are not
                // filtered, so a repeated handle has its element mappings sent again.
                foreach (string id in RevitUniqueHandles)
                {
                    // The string overload of GetElement looks the element up by unique id and
                    // returns null when the document has no such element, for example one deleted
                    // after the handles were gathered.
                    Element element = doc.GetElement(id);
                    // Handles that no longer resolve are skipped silently, and the loop goes on to
                    // the next one.
                    if (element != null)
                    {
                        // The conduit-run pass is optional. When the flag is false, only the
                        // element itself receives values, and conduitRunIdsProcessed is neither
                        // read nor changed.
                        if (bApplyToConduitRuns)
                        {
                            // The cache maps an element to the ids of the conduit runs it belongs
                            // to, so the feeder data of a conduit or fitting also reaches its
                            // whole run.
                            List<ElementId> conduitRunIds = ElementIdToRunIdsCache.GetConduitRunIds(element);
                            foreach (ElementId conduitRunId in conduitRunIds)
                            {
                                // The shared list stops a run that several elements belong to from
                                // being filled more than once. For example, if elements A and B
                                // both sit on run R, A's pass fills R and records it, and B's pass
                                // then skips R.
                                if (!conduitRunIdsProcessed.Contains(conduitRunId))
                                {
                                    // The as-cast gives null when the id resolves to something
                                    // other than a ConduitRun. IsValidObject rules out a run
                                    // object whose underlying element can no longer be used.
                                    ConduitRun run = doc.GetElement(conduitRunId) as ConduitRun;
                                    if (run != null && run.IsValidObject)
                                    {
                                        // The run gets the same 41 column keys and mappings as the
                                        // element below: 32 named feeder-schedule columns, then
                                        // Custom1 to Custom9. Each call pairs a column key string
                                        // with the WorksheetMap mapping for that column, so keep
                                        // the key and the mapping in step when adding or renaming
                                        // a column in either block.
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "RunIDColumn", configuration.WorksheetMap.RunIDMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "EquipmentOriginColumn", configuration.WorksheetMap.EquipmentOriginMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "OriginLocationColumn", configuration.WorksheetMap.OriginLocationMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "EquipmentDestinationColumn", configuration.WorksheetMap.EquipmentDestinationMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "DestinationLocationColumn", configuration.WorksheetMap.DestinationLocationMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "EquipmentSizeColumn", configuration.WorksheetMap.EquipmentSizeMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "PanelTypeColumn", configuration.WorksheetMap.PanelTypeMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "VoltageColumn", configuration.WorksheetMap.VoltageMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "PanelAicRatingColumn", configuration.WorksheetMap.PanelAicRatingMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "PanelFeedLocationColumn", configuration.WorksheetMap.PanelFeedLocationMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "FeederTagColumn", configuration.WorksheetMap.FeederTagMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "FeederSetsColumn", configuration.WorksheetMap.FeederSetsMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "CarrierSizeColumn", configuration.WorksheetMap.CarrierSizeMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "CarrierTypeColumn", configuration.WorksheetMap.CarrierTypeMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "WireDatabaseColumn", configuration.WorksheetMap.WireDatabaseMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "WireQuantityColumn", configuration.WorksheetMap.WireQuantityMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "WireSizeColumn", configuration.WorksheetMap.WireSizeMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "WireTypeColumn", configuration.WorksheetMap.WireTypeMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "WireInsulationColumn", configuration.WorksheetMap.WireInsulationMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "PhaseWireQuantityColumn", configuration.WorksheetMap.PhaseWireQuantityMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "PhaseWireSizeColumn", configuration.WorksheetMap.PhaseWireSizeMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "PhaseWireTypeColumn", configuration.WorksheetMap.PhaseWireTypeMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "PhaseWireInsulationColumn", configuration.WorksheetMap.PhaseWireInsulationMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "NeutralWireQuantityColumn", configuration.WorksheetMap.NeutralWireQuantityMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "NeutralWireSizeColumn", configuration.WorksheetMap.NeutralWireSizeMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "NeutralWireTypeColumn", configuration.WorksheetMap.NeutralWireTypeMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "NeutralWireInsulationColumn", configuration.WorksheetMap.NeutralWireInsulationMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "GroundQuantityColumn", configuration.WorksheetMap.GroundQuantityMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "GroundSizeColumn", configuration.WorksheetMap.GroundSizeMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "GroundTypeColumn", configuration.WorksheetMap.GroundTypeMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "GroundInsulationColumn", configuration.WorksheetMap.GroundInsulationMapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "InstallationTypeColumn", configuration.WorksheetMap.InstallationTypeMapping, dataManager);
                                        // The custom columns use bare keys, "Custom1" to
                                        // "Custom9", without the "Column" suffix that the named
                                        // columns carry.
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "Custom1", configuration.WorksheetMap.Custom1Mapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "Custom2", configuration.WorksheetMap.Custom2Mapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "Custom3", configuration.WorksheetMap.Custom3Mapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "Custom4", configuration.WorksheetMap.Custom4Mapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "Custom5", configuration.WorksheetMap.Custom5Mapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "Custom6", configuration.WorksheetMap.Custom6Mapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "Custom7", configuration.WorksheetMap.Custom7Mapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "Custom8", configuration.WorksheetMap.Custom8Mapping, dataManager);
                                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, run, "Custom9", configuration.WorksheetMap.Custom9Mapping, dataManager);
                                    }
                                    // The id is recorded even when the run failed to load or was
                                    // not a valid ConduitRun, so later elements and later calls do
                                    // not look that id up again.
                                    conduitRunIdsProcessed.Add(conduitRunId);
                                }
                            }
                        }

                        // The element itself always receives the full set of 41 column values.
                        // This holds whether or not run data was applied above and whether or not
                        // its runs had already been processed.
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "RunIDColumn", configuration.WorksheetMap.RunIDMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "EquipmentOriginColumn", configuration.WorksheetMap.EquipmentOriginMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "OriginLocationColumn", configuration.WorksheetMap.OriginLocationMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "EquipmentDestinationColumn", configuration.WorksheetMap.EquipmentDestinationMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "DestinationLocationColumn", configuration.WorksheetMap.DestinationLocationMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "EquipmentSizeColumn", configuration.WorksheetMap.EquipmentSizeMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "PanelTypeColumn", configuration.WorksheetMap.PanelTypeMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "VoltageColumn", configuration.WorksheetMap.VoltageMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "PanelAicRatingColumn", configuration.WorksheetMap.PanelAicRatingMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "PanelFeedLocationColumn", configuration.WorksheetMap.PanelFeedLocationMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "FeederTagColumn", configuration.WorksheetMap.FeederTagMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "FeederSetsColumn", configuration.WorksheetMap.FeederSetsMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "CarrierSizeColumn", configuration.WorksheetMap.CarrierSizeMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "CarrierTypeColumn", configuration.WorksheetMap.CarrierTypeMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "WireDatabaseColumn", configuration.WorksheetMap.WireDatabaseMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "WireQuantityColumn", configuration.WorksheetMap.WireQuantityMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "WireSizeColumn", configuration.WorksheetMap.WireSizeMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "WireTypeColumn", configuration.WorksheetMap.WireTypeMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "WireInsulationColumn", configuration.WorksheetMap.WireInsulationMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "PhaseWireQuantityColumn", configuration.WorksheetMap.PhaseWireQuantityMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "PhaseWireSizeColumn", configuration.WorksheetMap.PhaseWireSizeMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "PhaseWireTypeColumn", configuration.WorksheetMap.PhaseWireTypeMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "PhaseWireInsulationColumn", configuration.WorksheetMap.PhaseWireInsulationMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "NeutralWireQuantityColumn", configuration.WorksheetMap.NeutralWireQuantityMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "NeutralWireSizeColumn", configuration.WorksheetMap.NeutralWireSizeMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "NeutralWireTypeColumn", configuration.WorksheetMap.NeutralWireTypeMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "NeutralWireInsulationColumn", configuration.WorksheetMap.NeutralWireInsulationMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "GroundQuantityColumn", configuration.WorksheetMap.GroundQuantityMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "GroundSizeColumn", configuration.WorksheetMap.GroundSizeMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "GroundTypeColumn", configuration.WorksheetMap.GroundTypeMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "GroundInsulationColumn", configuration.WorksheetMap.GroundInsulationMapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "InstallationTypeColumn", configuration.WorksheetMap.InstallationTypeMapping, dataManager);
                        // The custom columns follow the named ones, in the same order as in the
                        // run block above.
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "Custom1", configuration.WorksheetMap.Custom1Mapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "Custom2", configuration.WorksheetMap.Custom2Mapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "Custom3", configuration.WorksheetMap.Custom3Mapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "Custom4", configuration.WorksheetMap.Custom4Mapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "Custom5", configuration.WorksheetMap.Custom5Mapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "Custom6", configuration.WorksheetMap.Custom6Mapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "Custom7", configuration.WorksheetMap.Custom7Mapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "Custom8", configuration.WorksheetMap.Custom8Mapping, dataManager);
                        GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, element, "Custom9", configuration.WorksheetMap.Custom9Mapping, dataManager);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a list of data that will be applied from this connector, for each Revit element.
        /// </summary>
        /// <param name="connector">The connector whose totals we are going to send back to Revit.</param>
        /// <param name="configuration">The export format's configuration.</param>
        /// <param name="conduitRunIdsProcessed">A list of conduit run element ids that have already been processed by this connector.</param>
        private void GetDataToApplyTotalsToRevitUniqueHandles(ElectricalSystem.EquipmentConnector connector, ExcelImportConfiguration configuration, ref List<ElementId> conduitRunIdsProcessed, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            // As in the method above, every total and status value goes to the one shared manager
            // instance.
            ElementParameterUpdateManager dataManager = ElementParameterUpdateManager.Instance;
            // This local list holds the run ids touched in this call only. It removes duplicates
            // within the call and is merged into conduitRunIdsProcessed at the end.
            List<ElementId> ids = new List<ElementId>();

            // Without a configuration the loops are skipped, ids stays empty, and the merge at the
            // end adds nothing.
            if (configuration != null)
            {
                // A connector can carry several source-information entries, and each one sends its
                // own totals to its own set of elements.
                foreach (ElectricalSystem.SourceInformationBase sourceInformation in connector.RevitSourceInformation)
                {
                    // Only the connector kind of source information carries the length, bend
                    // angle, wire length and status totals used here. Other SourceInformationBase
                    // entries are passed over.
                    ElectricalSystem.SourceInformationConnector sourceConnectorInformation = sourceInformation as ElectricalSystem.SourceInformationConnector;
                    if (sourceConnectorInformation != null)
                    {
                        // The loop reads UniqueIds through the base-typed variable, but it is the
                        // same object as sourceConnectorInformation.
                        foreach (string id in sourceInformation.UniqueIds)
                        {
                            // Elements are resolved in the control's own _document field, whereas
                            // the method above takes its document as a parameter. Unknown ids come
                            // back null and are skipped.
                            Element element = _document.GetElement(id);
                            if (element != null)
                            {
                                // The totals are nullable numbers. The helper drops any total that
                                // is null, so an entry with no computed length leaves the
                                // parameter unchanged.
                                GetDataToApplyWorksheetMapTotalsToParameterValue(element, configuration.WorksheetMap.TotalConduitLengthMapping, sourceConnectorInformation.TotalLength, dataManager);
                                GetDataToApplyWorksheetMapTotalsToParameterValue(element, configuration.WorksheetMap.TotalConduitBendAnglesMapping, sourceConnectorInformation.TotalBendAngle, dataManager);
                                // The wire length is obtained by calling TotalWireLength(false)
                                // once for the element and again for each run below, rather than
                                // being stored once.
                                GetDataToApplyWorksheetMapTotalsToParameterValue(element, configuration.WorksheetMap.TotalWireLengthMapping, sourceConnectorInformation.TotalWireLength(false), dataManager);
                                // Status goes through the string helper, which queues a value only
                                // when it differs from the parameter's current one.
                                GetDataToApplyWorksheetMapStatusToParameterValue(element, configuration.WorksheetMap.StatusMapping, sourceConnectorInformation.Status, dataManager);

                                // The element's runs get the same four values, so run parameters
                                // carry the same totals as the element.
                                List<ElementId> conduitRunIds = ElementIdToRunIdsCache.GetConduitRunIds(element);
                                foreach (ElementId conduitRunId in conduitRunIds)
                                {
                                    // Duplicates are checked against the local ids list only, not
                                    // against conduitRunIdsProcessed, so a run recorded by an
                                    // earlier call still receives these totals here. Within one
                                    // call the first source entry to reach a run wins: if two
                                    // entries both touch run R, R gets the first entry's totals
                                    // and the second entry skips it.
                                    if (!ids.Contains(conduitRunId))
                                    {
                                        // An id that is missing or is not a ConduitRun gives null
                                        // from the as-cast, and IsValidObject leaves out run
                                        // objects that can no longer be used.
                                        ConduitRun run = _document.GetElement(conduitRunId) as ConduitRun;
                                        if (run != null && run.IsValidObject)
                                        {
                                            // These are the same four mappings as for the element
                                            // above, in the same order.
                                            GetDataToApplyWorksheetMapTotalsToParameterValue(run, configuration.WorksheetMap.TotalConduitLengthMapping, sourceConnectorInformation.TotalLength, dataManager);
                                            GetDataToApplyWorksheetMapTotalsToParameterValue(run, configuration.WorksheetMap.TotalConduitBendAnglesMapping, sourceConnectorInformation.TotalBendAngle, dataManager);
                                            GetDataToApplyWorksheetMapTotalsToParameterValue(run, configuration.WorksheetMap.TotalWireLengthMapping, sourceConnectorInformation.TotalWireLength(false), dataManager);
                                            GetDataToApplyWorksheetMapStatusToParameterValue(run, configuration.WorksheetMap.StatusMapping, sourceConnectorInformation.Status, dataManager);
                                        }
                                        // The id is added whether or not the run resolved, so a
                                        // bad id is not looked up again in this call.
                                        ids.Add(conduitRunId);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Each run id seen in this call is appended to the caller's list at most once. For
            // example, merging local [R1, R2] into a caller list holding [R2] gives [R2, R1].
            foreach (ElementId id in ids)
            {
                // The Contains check keeps the caller's list free of duplicates, because that list
                // may already hold runs from the feeder pass or from other connectors.
                if (!conduitRunIdsProcessed.Contains(id))
                {
                    conduitRunIdsProcessed.Add(id);
                }
            }
        }

        /// <summary>
        /// Gets widget data and updates any parameter values. Some properties will need to be updated immediately after running the solver,
        /// such as total conduit length, since source information totals are changed when running the solver.
        /// </summary>
        /// <param name="element">A Revit element to get or set parameter values for.</param>
        /// <param name="mapping">The worksheet mapping for this column.</param>
        /// <param name="value">The new value for this column.</param>
        private void GetDataToApplyWorksheetMapTotalsToParameterValue(Element element, Mapping mapping, double? value, ElementParameterUpdateManager dataManager)
        {
            // A mapping is used only when it exists, is switched on through SetParameterValue, and
            // names a parameter. A null or empty ParameterName means the column is not linked to
            // any Revit parameter.
            if (mapping != null && mapping.SetParameterValue && !String.IsNullOrEmpty(mapping.ParameterName))
            {
                // The lookup goes through ParameterHelper by the name from the mapping. If the
                // element has no parameter of that name, the result is null and nothing is queued.
                Parameter parameter = ParameterHelper.LookupParameter(element, mapping.ParameterName);
                // Three conditions must all hold: the parameter exists, it can be written, and a
                // total was actually computed. A null total is skipped rather than written as
                // zero.
                if (parameter != null && !parameter.IsReadOnly && value != null)
                {
                    // The unwrapped double goes to the manager along with the element and
                    // parameter, and this method does no unit conversion of its own.
                    dataManager.AddUpdateData(element, parameter, value.Value);
                }
            }
        }

        /// <summary>
        /// Gets widget data and updates any parameter values. Some properties will need to be updated immediately after running the solver,
        /// such as status, since source information totals are changed when running the solver.
        /// </summary>
        /// <param name="element">A Revit element to get or set parameter values for.</param>
        /// <param name="mapping">The worksheet mapping for this column.</param>
        /// <param name="value">The new value for this column.</param>
        private void GetDataToApplyWorksheetMapStatusToParameterValue(Element element, Mapping mapping, string value, ElementParameterUpdateManager dataManager)
        {
            // The gating is the same as in the totals helper: the mapping must exist, be enabled,
            // and name a parameter.
            if (mapping != null && mapping.SetParameterValue && !String.IsNullOrEmpty(mapping.ParameterName))
            {
                // This is the same name-based lookup through ParameterHelper as in the totals
                // helper.
                Parameter parameter = ParameterHelper.LookupParameter(element, mapping.ParameterName);
                // Unlike the totals helper, this one does not check the value for null. Instead it
                // compares the value read by ParameterHelper.GetParameterValue with the new status
                // and queues an update only when the two differ.
                if (parameter != null && (!parameter.IsReadOnly && ParameterHelper.GetParameterValue(parameter) != value))
                {
                    // The status string goes to the manager unchanged, together with the element
                    // and parameter it belongs to.
                    dataManager.AddUpdateData(element, parameter, value);
                }
            }
        }
        #endregion
    }
}
