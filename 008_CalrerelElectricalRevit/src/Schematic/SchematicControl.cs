/*
 * Builds the electrical project model from the active Revit document and, optionally, its loaded
 * links, then writes feeder schedule data back onto Revit elements, all inside one transaction.
 * InitializeProjectFromRevitModel registers source documents and creates or reuses a 3D view. It
 * then collects panels and junctions, flags manually reconciled nodes, adds conduit systems and
 * supply connections, and calls UpdateRevitFromFeederScheduleData. That method queues parameter
 * changes through the shared ElementParameterUpdateManager and runs them in one batch. The batch
 * result decides whether the transaction commits or rolls back. Wire data is built per connector
 * run by GetDataToApplyWireDataToRevitUniqueHandles and CreateWire, with a list of processed
 * conduit run ids shared across calls.
 */
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.ParameterDefinitions;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Logging;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.MepSystems.Model;
using Calrerel.Revit.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Calrerel.Electrical.Revit.Schematic
{
    public partial class SchematicControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Order matters here: panels and junctions must be in the project before reconciliation
        /// flags are set and before conduit systems and supply connections are added. Parameter
        /// writes come last so that they see the finished model. A null result from the update step
        /// is not expected, and the commit or rollback choice rests entirely on
        /// updateResult.Result.
        /// </summary>
        public void InitializeProjectFromRevitModel(ExcelImportConfiguration configuration, Calrerel.Common.UI.ProgressDialog progressDialog, List<string> manuallyReconciledNodeKeys)
        {
            try
            {
                // The host document is added before any link so that Count - 1 is its index. Links
                // appended afterwards do not move it. For example, if two sources were already
                // present, the host gets index 2 and links get 3, 4 and so on.
                SourceDocument projectRevitSourceDocument = new SourceDocument() { Name = _document.PathName };
                _project.SourceDocuments.Add(projectRevitSourceDocument);
                int projectSourceDocumentIndex = _project.SourceDocuments.Count - 1;
                if (Settings.Setup.Instance.AnalyzeLinkedModelsForSchematic)
                {
                    foreach (var link in new FilteredElementCollector(Document).OfCategory(BuiltInCategory.OST_RvtLinks))
                    {
                        if (link is RevitLinkInstance)
                        {
                            Autodesk.Revit.DB.Document linkDoc = (link as RevitLinkInstance).GetLinkDocument();
                            // A link that is not loaded returns no document and is skipped.
                            // SourceDocumentIndexOf returning -1 means the path is not yet
                            // registered. Several instances of the same linked file therefore add
                            // only one source document.
                            if (linkDoc != null && !string.IsNullOrEmpty(linkDoc.PathName) && _project.SourceDocumentIndexOf(linkDoc.PathName) == -1)
                            {
                                var source = new SourceDocument() { Name = linkDoc.PathName };
                                _project.SourceDocuments.Add(source);
                            }
                        }
                    }
                }
                // Every model change below, including the view, project parameters and element
                // updates, belongs to this one transaction. If an exception leaves the using block
                // before Commit, the started transaction is disposed uncommitted and Revit rolls
                // it back.
                using (Transaction revitTransaction = new Transaction(_document, "VALRELIO WireWorks Load Feeder Schedule"))
                {
                    // The preprocessor is attached before Start so that worksharing failures
                    // raised during the transaction are handled by it. The same instance is passed
                    // down to every helper and to the final update batch.
                    var workSharingFailuresPreprocessor = WorkSharingFailuresPreprocessor.ApplyToTransaction(revitTransaction);
                    revitTransaction.Start();
                    //Create WireWorks ray tracing view
                    _rayTracingView = null;
                    // An existing view with this exact name is reused rather than created again,
                    // because Revit view names must be unique and renaming a new view to a taken
                    // name would fail.
                    _rayTracingView = new FilteredElementCollector(_document).OfClass(typeof(Autodesk.Revit.DB.View3D)).FirstOrDefault(x => x.Name == "VALRELIO WireWorks Proximity Checks") as Autodesk.Revit.DB.View3D;
                    if (_rayTracingView == null)
                    {
                        _rayTracingView = Autodesk.Revit.DB.View3D.CreateIsometric(_document, FindViewTypeId(_document, ViewFamily.ThreeDimensional));
                        _rayTracingView.Name = "VALRELIO WireWorks Proximity Checks";
                    }
                    WirePullDefinition.CreateConduitPullProjectParametersAndFilters(_document);
                    //Check for valid junctions to add to project
                    Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> panelIdsPerDocument = null;
                    Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> junctionIdsPerDocument = null;
                    GetValidJunctionElementIdsFromRevitDocument(_document, ref panelIdsPerDocument, ref junctionIdsPerDocument);
                    AddRevitPanelsAndJunctionsToProject(ref panelIdsPerDocument, ref junctionIdsPerDocument, projectSourceDocumentIndex);
                    //Load user ignore system list
                    foreach (string nodeKey in manuallyReconciledNodeKeys)
                    {
                        if (_project.AllEquipmentNodes.ContainsKey(nodeKey))
                        {
                            _project.AllEquipmentNodes[nodeKey].IsManuallyReconciled = true;
                        }
                    }
                    AddRevitConduitSystemsToProject(configuration, projectSourceDocumentIndex, ref panelIdsPerDocument, ref junctionIdsPerDocument, progressDialog, workSharingFailuresPreprocessor);
                    UpdateSupplyConnectionsFromRevit(projectSourceDocumentIndex, ref panelIdsPerDocument, ref junctionIdsPerDocument);
                    ElementParameterUpdateManager.ParameterUpdateResult updateResult;
                    UpdateRevitFromFeederScheduleData(configuration, workSharingFailuresPreprocessor, out updateResult);
                    
                    CalculatePercentComplete();
                    UpdateElementIdToUniqueIdMap();

                    // The proximity view is deleted inside the same transaction unless the
                    // persistent-view setting is on. The field is cleared in both cases so that
                    // later code does not hold a stale view.
                    if (!Settings.Setup.Instance.Persistent3DView)
                    {
                        _document.Delete(_rayTracingView.Id);
                    }
                    _rayTracingView = null;
                    // On partial success the user decides: Yes commits what was written and leaves
                    // the listed elements unchanged, while No rolls back the whole import,
                    // including the view and project parameters.
                    if (updateResult.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.PartialSuccess)
                    {
                        List<string> formattedDescriptions = new List<string>();
                        foreach (Element e in updateResult.WorksharingElementFailures)
                        {
                            // Each entry has the form id:name:category. The null-conditional
                            // operators leave an empty segment when the id or category is missing,
                            // so the list is still built.
                            formattedDescriptions.Add(e.Id?.ToString() + ":" + e.Name + ":" + e.Category?.ToString());
                        }
                        WireWorksMessageBox msgBox = new WireWorksMessageBox(
                            "WireWorks Parameter Update Manager",
                            "The following items were not updated due to worksharing conflicts:",
                            formattedDescriptions,
                            true,
                            "Click yes to continue partially updated, or click no to rollback changes");
                        msgBox.ShowDialog();
                        if (msgBox.Result == MessageBoxResult.Yes)
                        {
                            revitTransaction.Commit();
                        }
                        else
                        {
                            revitTransaction.RollBack();
                        }
                    }
                    else if(updateResult.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.Failure)
                    {
                        // A failed update discards every change made since Start, not only the
                        // parameter writes.
                        MessageBox.Show("The current operation failed while updating parameters. All changes are being rolled back. Please try the command again", "Failed to Update Parameters", MessageBoxButton.OK, MessageBoxImage.Warning);
                        revitTransaction.RollBack();
                    }
                    else
                    {
                        revitTransaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step above, including the helpers, land here. The user sees
                // the full exception text, and the transaction is rolled back by disposal.
                LogManager.Logger.Error(ex, "There was a problem processing systems in the electrical schematic command.");
                MessageBox.Show("There was a problem processing systems in the electrical schematic command.\n\n" + ex.ToString(), "VALRELIO WireWorks", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs in two optional phases and then flushes. Phase one writes wire data when at least
        /// one wire mapping group is fully mapped. Phase two applies set-parameter mappings, first
        /// to nodes and then to connectors. The helpers only queue changes on the singleton
        /// manager; ExecuteElementUpdates performs them and produces updateResult.
        /// </summary>
        private void UpdateRevitFromFeederScheduleData(ExcelImportConfiguration configuration, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor, out ElementParameterUpdateManager.ParameterUpdateResult updateResult)
        {
            ElementParameterUpdateManager updateManager = ElementParameterUpdateManager.Instance;
            updateResult = null;
            try
            {
                // Because && binds tighter than ||, this is four alternatives: the five general
                // wire mappings, or all four neutral mappings, or all four phase mappings, or all
                // four ground mappings. A group with any unmapped target does not count.
                if (configuration.WorksheetMap.WireDatabaseMapping.Target != null && configuration.WorksheetMap.WireSizeMapping.Target != null &&
                    configuration.WorksheetMap.WireInsulationMapping.Target != null && configuration.WorksheetMap.WireQuantityMapping.Target != null &&
                    configuration.WorksheetMap.WireTypeMapping.Target != null ||
                    configuration.WorksheetMap.NeutralWireSizeMapping.Target != null && configuration.WorksheetMap.NeutralWireInsulationMapping.Target != null &&
                    configuration.WorksheetMap.NeutralWireQuantityMapping.Target != null && configuration.WorksheetMap.NeutralWireTypeMapping.Target != null ||
                    configuration.WorksheetMap.PhaseWireSizeMapping.Target != null && configuration.WorksheetMap.PhaseWireInsulationMapping.Target != null &&
                    configuration.WorksheetMap.PhaseWireQuantityMapping.Target != null && configuration.WorksheetMap.PhaseWireTypeMapping.Target != null ||
                    configuration.WorksheetMap.GroundTypeMapping.Target != null && configuration.WorksheetMap.GroundSizeMapping.Target != null &&
                    configuration.WorksheetMap.GroundInsulationMapping.Target != null && configuration.WorksheetMap.GroundQuantityMapping.Target != null)
                {
                    // Each phase keeps its own processed-run list, so a conduit run handled for
                    // wire data can still receive parameter values in phase two.
                    List<ElementId> conduitRunIdsProcessed = new List<ElementId>();
                    foreach (EquipmentConnector eqConn in _project.AllEquipmentConnectors.Values)
                    {
                        foreach (var sourceInformation in eqConn.ExcelSourceInformation)
                        {
                            // An Excel source entry is matched to Revit source entries with the
                            // same RunID. Entries with no unique ids are skipped because there is
                            // nothing to write to.
                            foreach (var revitSourceInformation in eqConn.RevitSourceInformation.Where(x => (x as SourceInformationConnector).RunID == (sourceInformation as SourceInformationConnector).RunID && x.UniqueIds.Count > 0))
                            {
                                GetDataToApplyWireDataToRevitUniqueHandles(revitSourceInformation.UniqueIds, sourceInformation, eqConn, configuration, ref conduitRunIdsProcessed, workSharingFailuresPreprocessor);
                            }
                        }
                    }
                }
                if (configuration.HasSetParameterValueMappings())
                {
                    List<ElementId> conduitRunIdsProcessed = new List<ElementId>();
                    foreach (var item in _project.AllEquipmentNodes.Values)
                    {
                        // Only the first Excel source of a node is used. Nodes with no Excel
                        // source get no parameter values at all.
                        var sourceInformation = item.ExcelSourceInformation.FirstOrDefault();
                        if (sourceInformation != null)
                        {
                            // Handles are grouped by source document index, which is resolved back
                            // to the host or linked Document before values are applied.
                            foreach (var revitUniqueHandle in item.AllRevitUniqueHandles())
                            {
                                GetDataToApplyToRevitUniqueHandles(
                                    GetDocumentForProjectSourceDocument(revitUniqueHandle.Key),
                                    revitUniqueHandle.Value,
                                    sourceInformation,
                                    item,
                                    configuration,
                                    ref conduitRunIdsProcessed,
                                    false,
                                    workSharingFailuresPreprocessor);
                            }
                        }
                    }

                    //Export Connectors after nodes so panel calculation logic exists on nodes.
                    conduitRunIdsProcessed.Clear();
                    // Clearing the list first lets the connector pass claim conduit runs that the
                    // node pass already touched.
                    foreach (var eqConn in _project.AllEquipmentConnectors.Values)
                    {
                        foreach (var sourceInformation in eqConn.ExcelSourceInformation)
                        {
                            foreach (var revitSourceInformation in eqConn.RevitSourceInformation.Where(x => 
                                                (x as SourceInformationConnector).RunID == (sourceInformation as SourceInformationConnector).RunID && x.UniqueIds.Count > 0))
                            {
                                // Connector values always target the host Document. The flag here
                                // is true, while the node pass above passes false.
                                GetDataToApplyToRevitUniqueHandles(
                                    Document,
                                    revitSourceInformation.UniqueIds,
                                    sourceInformation,
                                    eqConn,
                                    configuration,
                                    ref conduitRunIdsProcessed,
                                    true,
                                    workSharingFailuresPreprocessor);
                            }
                            // Totals are queued once per Excel source entry, after its matching
                            // Revit entries. They use the same processed-run list, so runs claimed
                            // above are not claimed again here.
                            GetDataToApplyTotalsToRevitUniqueHandles(eqConn, configuration, ref conduitRunIdsProcessed, workSharingFailuresPreprocessor);
                        }
                    }
                }
                updateResult = updateManager.ExecuteElementUpdates(_document, workSharingFailuresPreprocessor);
            }
            catch (Exception ex)
            {
                // When an exception is caught here, updateResult keeps the null set at the start
                // and nothing queued is executed.
                LogManager.Logger.Error(ex, "There was a problem updating Revit elements from feeder schedule data.");
                MessageBox.Show("There was a problem updating Revit elements from feeder schedule data.\n\n" + ex.ToString(), "VALRELIO WireWorks", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds one wire run for a connector's Excel row and applies it to the host elements and
        /// to any conduit runs they belong to that no earlier call has claimed. Runs are claimed
        /// through the shared conduitRunIdsProcessed list.
        /// </summary>
        private void GetDataToApplyWireDataToRevitUniqueHandles(List<string> RevitUniqueHandles, SourceInformationBase sourceInformation, EquipmentBase item, ExcelImportConfiguration configuration, ref List<ElementId> conduitRunIdsProcessed, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            ElementParameterUpdateManager updateManager = ElementParameterUpdateManager.Instance;
            SourceInformationConnector sourceInfo = sourceInformation as SourceInformationConnector;
            if (sourceInfo == null)
            {
                return;
            }
            // The method exits when no size label is filled in, or when every quantity is zero; &&
            // groups before ||. For example, a row with a ground size label but all four
            // quantities at 0 adds no wires.
            if (string.IsNullOrEmpty(sourceInfo.WireSizeLabel) && string.IsNullOrEmpty(sourceInfo.PhaseWireSizeLabel) && string.IsNullOrEmpty(sourceInfo.NeutralWireSizeLabel) && string.IsNullOrEmpty(sourceInfo.GroundSizeLabel) ||
                sourceInfo.WireQuantity == 0 && sourceInfo.PhaseWireQuantity == 0 && sourceInfo.NeutralWireQuantity == 0 && sourceInfo.GroundQuantity == 0)
            {
                return;
            }
            // All four lookups use the same database label with each conductor's own type, size
            // and insulation. A null record leaves that conductor out of the run.
            var wireRecord = WireDatabase.GetRecordByWireData(sourceInfo.WireDatabaseLabel, sourceInfo.WireType, sourceInfo.WireSizeLabel, sourceInfo.WireInsulation);
            var phaseWireRecord = WireDatabase.GetRecordByWireData(sourceInfo.WireDatabaseLabel, sourceInfo.PhaseWireType, sourceInfo.PhaseWireSizeLabel, sourceInfo.PhaseWireInsulation);
            var neutralWireRecord = WireDatabase.GetRecordByWireData(sourceInfo.WireDatabaseLabel, sourceInfo.NeutralWireType, sourceInfo.NeutralWireSizeLabel, sourceInfo.NeutralWireInsulation);
            var groundWireRecord = WireDatabase.GetRecordByWireData(sourceInfo.WireDatabaseLabel, sourceInfo.GroundType, sourceInfo.GroundSizeLabel, sourceInfo.GroundInsulation);
            if (wireRecord == null && groundWireRecord == null && phaseWireRecord == null && neutralWireRecord == null)
            {
                return;
            }
            // The outer Wire acts only as a container whose Wires list holds the load, phase,
            // neutral and ground conductors that were found.
            var wireRun = new WirePull.Wire(null, workSharingFailuresPreprocessor);
            if (wireRecord != null)
            {
                wireRun.Wires.Add(CreateWire(wireRecord, sourceInfo.WireQuantity.ToString(), Calrerel.MepSystems.Model.WireType.Load, workSharingFailuresPreprocessor));
            }
            if (phaseWireRecord != null)
            {
                wireRun.Wires.Add(CreateWire(phaseWireRecord, sourceInfo.PhaseWireQuantity.ToString(), Calrerel.MepSystems.Model.WireType.Phase, workSharingFailuresPreprocessor));
            }
            if (neutralWireRecord != null)
            {
                wireRun.Wires.Add(CreateWire(neutralWireRecord, sourceInfo.NeutralWireQuantity.ToString(), Calrerel.MepSystems.Model.WireType.Neutral, workSharingFailuresPreprocessor));
            }
            if (groundWireRecord != null)
            {
                wireRun.Wires.Add(CreateWire(groundWireRecord, sourceInfo.GroundQuantity.ToString(), Calrerel.MepSystems.Model.WireType.Ground, workSharingFailuresPreprocessor));
            }

            var elementsToApplyTo = new List<Element>();
            foreach(string RevitUniqueHandle in RevitUniqueHandles)
            {
                // Handles are looked up only in the host document, so a handle that does not
                // resolve there, such as one from a linked model, is skipped along with its runs.
                var element = _document.GetElement(RevitUniqueHandle);
                if (element != null)
                {
                    elementsToApplyTo.Add(element);
                    foreach (ElementId conduitRunId in Caches.ElementIdToRunIdsCache.GetConduitRunIds(element))
                    {
                        // A run already claimed by an earlier connector in this phase is not added
                        // again.
                        if (conduitRunIdsProcessed.Contains(conduitRunId))
                        {
                            continue;
                        }
                        else
                        {
                            var conduitRun = _document.GetElement(conduitRunId) as Autodesk.Revit.DB.Electrical.ConduitRun;
                            if (conduitRun != null && conduitRun.IsValidObject)
                            {
                                elementsToApplyTo.Add(conduitRun);
                            }
                            // The id is recorded even when the run element is missing or invalid,
                            // so it is not looked up again later in the phase.
                            conduitRunIdsProcessed.Add(conduitRunId);
                        }
                    }
                }
            }
            // The target list holds the resolved host elements followed by the conduit runs newly
            // claimed for them.
            wireRun.ElementsToApplyTo(_document, elementsToApplyTo, true, workSharingFailuresPreprocessor);
        }

        /// <summary>
        /// Copies the identifying fields of a database record into a new Wire with the given
        /// quantity and role. Reel tension is set to "0", and the wire is not linked to any element
        /// here.
        /// </summary>
        private Calrerel.Electrical.Revit.WirePull.Wire CreateWire(Calrerel.MepSystems.Electrical.WireRecord wireRecord, string quantity, Calrerel.MepSystems.Model.WireType wireType, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            Calrerel.Electrical.Revit.WirePull.Wire retVal = new WirePull.Wire(null, workSharingFailuresPreprocessor);
            retVal.Database = wireRecord.Database;
            retVal.ID = wireRecord.ID;
            retVal.Gauge = wireRecord.Gauge;
            retVal.Insulation = wireRecord.Insulation;
            retVal.Material = wireRecord.Material;
            retVal.QuantityString = quantity;
            retVal.ReelTensionString = "0";
            retVal.WireType = wireType;
            return retVal;
        }
    }
}
