/*
 * Keeps the schematic model in step with edits made in the Revit document. A change batch
 * (deleted, added and modified ids) is handled inside one transaction in a fixed order: deleted
 * elements drop their nodes and connectors, added elements are registered, and modified elements
 * are dropped and then re-registered under a map from new name to old name. System graphs are then
 * rebuilt for the affected elements and connectors and supply connections are updated from them.
 * Parameter writes queued on the shared ElementParameterUpdateManager are applied last, and their
 * outcome decides whether to commit or roll back. After that the diagram is rebuilt, which
 * recomputes percent complete and the warnings that compare Revit parameter values with
 * Excel-import data.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Calrerel.Electrical.Revit.Model;
using Calrerel.Electrical.Revit.Revit;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Logging;
using Calrerel.MepSystems.Model;
using Calrerel.Revit.Common;
using Calrerel.Revit.MepSystems.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using ConduitHelper = Calrerel.Electrical.Revit.Revit.ConduitHelper;
using Element = Autodesk.Revit.DB.Element;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace Calrerel.Electrical.Revit.Schematic
{
    public partial class SchematicControl : INotifyPropertyChanged
    {
        #region Private Methods

        /// <summary>
        /// Queues run id, origin and destination writes for one element; nothing is written here,
        /// since the manager applies the writes later inside the sync transaction. An empty or null
        /// value skips its parameter, and so does an element that lacks the mapped parameter. A
        /// write is queued only when the current value differs (CompareParameterValues false).
        /// </summary>
        private void GetDataToSetElementToFromBasedAndRunId(Element element, ExcelImportConfiguration configuration, string runId, string from, string to, bool bNodeDetectionEnabled)
        {
            // The manager is a shared singleton, so these writes join any others already queued in
            // the same change batch and are applied together by ExecuteElementUpdates.
            ElementParameterUpdateManager manager = ElementParameterUpdateManager.Instance;
            if (!string.IsNullOrEmpty(runId))
            {
                Autodesk.Revit.DB.Parameter parameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element,
                    configuration.WorksheetMap.RunIDMapping.ParameterName);
                if (parameter != null)
                {
                    // Unlike origin and destination, the run id has an extra gate: it is written
                    // when the mapping is set to write values, or when node detection is on and
                    // the parameter is still empty, so that detection only fills blanks and never
                    // overwrites an existing run id.
                    if (configuration.WorksheetMap.RunIDMapping.SetParameterValue || (bNodeDetectionEnabled && String.IsNullOrEmpty(Calrerel.Revit.Common.ParameterHelper.GetParameterValue(parameter))))
                    {
                        if (!Calrerel.Revit.Common.ParameterHelper.CompareParameterValues(parameter, runId))
                        {
                            manager.AddUpdateData(element, parameter, runId);
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(from))
            {
                Autodesk.Revit.DB.Parameter parameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element,
                    configuration.WorksheetMap.EquipmentOriginMapping.ParameterName);
                // Origin and destination have no mapping flag; any non-empty value that differs
                // from the current one is queued.
                if (parameter != null && !Calrerel.Revit.Common.ParameterHelper.CompareParameterValues(parameter, from))
                {
                    manager.AddUpdateData(element, parameter, from);
                }
            }
            if (!string.IsNullOrEmpty(to))
            {
                Autodesk.Revit.DB.Parameter parameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element,
                    configuration.WorksheetMap.EquipmentDestinationMapping.ParameterName);
                if (parameter != null && !Calrerel.Revit.Common.ParameterHelper.CompareParameterValues(parameter, to))
                {
                    manager.AddUpdateData(element, parameter, to);
                }
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Entry point for one batch of document changes. All model updates and parameter writes
        /// happen in a single transaction. When the update manager reports partial success or
        /// failure, the user's choice or a rollback decides the outcome. The diagram is rebuilt
        /// after the transaction ends, whether it was committed or rolled back. Any exception is
        /// logged and shown, so nothing propagates to the caller.
        /// </summary>
        public void OnRevitDocumentChange(List<ElementId> deletedIds, List<ElementId> addedIds, List<ElementId> modifiedIds, bool bIsUndoModify)
        {
            try
            {
                // Family documents and closed or invalid documents hold no schematic data, so the
                // whole batch is ignored.
                if (_document == null || !_document.IsValidObject || _document.IsFamilyDocument)
                    return;

                // Every document change below, including creating and deleting the proximity-check
                // view, happens inside this transaction.
                using (Transaction transaction = new Transaction(_document, "VALRELIO WireWorks Automatic Electrical Schematic Update"))
                {
                    // The preprocessor is attached before Start so that worksharing failures
                    // raised by this transaction go through it. The same instance is later used to
                    // check out elements and to run the parameter writes.
                    WorkSharingFailuresPreprocessor preprocessor = WorkSharingFailuresPreprocessor.ApplyToTransaction(transaction);
                    transaction.Start();

                    _rayTracingView = null; // force found or recreate
                    _rayTracingView = new FilteredElementCollector(_document)
                        .OfClass(typeof(View3D))
                        .FirstOrDefault(element => element.Name == "VALRELIO WireWorks Proximity Checks") as View3D;
                    // The proximity-check view is looked up by its exact name and created only
                    // when missing. Renaming that view in the model causes a second one to be
                    // created on the next change.
                    if (_rayTracingView == null)
                    {
                        try
                        {
                            _rayTracingView = View3D.CreateIsometric(_document, FindViewTypeId(_document, ViewFamily.ThreeDimensional));
                            _rayTracingView.Name = "VALRELIO WireWorks Proximity Checks";
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                            // Returning here leaves the using block without Commit, so the started
                            // transaction is disposed uncommitted. RebuildCurrentDiagram is also
                            // skipped for this batch.
                            return;
                        }
                    }

                    // These dictionaries stay null until the first element that needs them is
                    // processed; OnRevitElementModified then fills them through ref, and the same
                    // lists are reused for the rest of the batch.
                    Dictionary<Document, List<ElementId>> validPanelAndRoomElementIds = null;
                    Dictionary<Document, List<ElementId>> validJunctionBoxElementIds = null;
                    List<SystemGraph> systemGraphsModified = new List<SystemGraph>();

                    // Deletions run first so that stale nodes and connectors are gone before added
                    // or modified elements are matched against the project.
                    foreach (ElementId deletedId in deletedIds)
                    {
                        OnRevitElementDeleted(deletedId);
                    }

                    try
                    {
                        // Conduit collections are cached only while the added elements are
                        // processed. The finally block clears the cache and turns caching off even
                        // on an exception, so no later caller reads collections from this batch.
                        ConduitHelper.UseCachedDocumentCollections = true;
                        foreach (ElementId addedId in addedIds)
                        {
                            OnRevitElementModified(addedId, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, ref systemGraphsModified, bIsUndoModify, null, false);
                        }
                    }
                    finally
                    {
                        ConduitHelper.ClearCachedDocumentCollections();
                        ConduitHelper.UseCachedDocumentCollections = false;
                    }

                    systemGraphsModified.Clear();

                    // build list of new and modified element ids
                    // for modified elements, we need to get all system graphs containing them
                    List<ElementId> elementIdsInGraphEnumerable = modifiedIds.Union(addedIds).ToList();
                    // For each modified element that still exists, every project node whose Revit
                    // handles include its UniqueId adds all connector elements that run from or to
                    // that node. Moving a panel, for example, also pulls in its feeders' conduits.
                    foreach (ElementId modifiedId in modifiedIds)
                    {
                        Element modifiedElement = _document.GetElement(modifiedId);
                        if (modifiedElement == null)
                            continue;

                        // target equipment nodes in project
                        foreach (EquipmentNode equipmentNode in _project.AllEquipmentNodes.Values.Where(e => e.AllRevitUniqueHandles().Values.Any(ids => ids.Contains(modifiedElement.UniqueId))))
                        {
                            // add all elements in all target nodes' graphs to elementIdsInGraphEnumerable
                            AddUniqueElementIds(elementIdsInGraphEnumerable, GetConnectionElementIds(equipmentNode));
                        }
                    }

                    // gather old names
                    Dictionary<string, string> mapNewNameToOldNameForModifiedNodes = new Dictionary<string, string>();

                    // Old names are gathered in a separate pass before any re-registration. Each
                    // modified element is first removed as if deleted; that returns the key of the
                    // node it backed.
                    foreach (ElementId modifiedId in modifiedIds)
                    {
                        string newName = "";
                        Element modifiedElement = _document.GetElement(modifiedId);
                        if (modifiedElement != null && modifiedElement.IsValidObject)
                        {
                            newName = GetPanelOrJunctionBoxName(modifiedElement);
                        }

                        // This call also removes the id from _elementIdToUniqueIdMap. The
                        // re-registration loop below adds it back.
                        string oldName = OnRevitElementDeleted(modifiedId);
                        if (string.IsNullOrEmpty(oldName))
                        {
                            oldName = newName;
                        }

                        // Keyed by the new name. For example, if newName is "B" and the deleted
                        // node's key was "A", the map holds B→A so the node can be matched under
                        // its old identity. An element that backed no node maps its name to
                        // itself. When two elements share a new name, the later one wins.
                        mapNewNameToOldNameForModifiedNodes[newName] = oldName;
                    }

                    // Modified elements are re-registered with bIsModify forced to true and with
                    // the name map. Added elements above used the caller's undo flag and no map.
                    foreach (ElementId modifiedId in modifiedIds)
                    {
                        OnRevitElementModified(modifiedId, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, ref systemGraphsModified, true, mapNewNameToOldNameForModifiedNodes, false);
                    }


                    // The graph list is rebuilt here, limited to the collected ids, and replaces
                    // anything gathered earlier. The conduit factory receives the junction-box ids
                    // filled in during the loops above.
                    systemGraphsModified = SystemGraphHelper.GetSystemGraphs(_document, LogManager.Logger, new SystemGraphConfiguration(
                        null,
                        null,
                        null,
                        null,
                        new WireWorksConduitConnectableFactory(ConduitHelper.Instance, validJunctionBoxElementIds, Settings.Setup.Instance.CategoryFlexPipe)),
                        allIds: elementIdsInGraphEnumerable);

                    List<string> sourceMessages = new List<string>();
                    // The index and the configuration are read once and shared by every connector
                    // update below.
                    int sourceDocumentIndex = _project.SourceDocumentIndexOf(_document.PathName);
                    ExcelImportConfiguration configuration = _project.GetConfiguration();

                    // In a workshared model, the conduit elements of every rebuilt graph are
                    // checked out before any connector or parameter updates touch them. Only
                    // connectables of the conduit type are collected.
                    if (_document.IsWorkshared)
                    {
                        List<ElementId> elements = new List<ElementId>();
                        foreach (SystemGraph systemGraph in systemGraphsModified)
                        {
                            foreach (IConnectable item in systemGraph.GetAllConnectables())
                            {
                                WireWorksConduitConnectable conduitConnectable = item as WireWorksConduitConnectable;
                                if (conduitConnectable != null)
                                    elements.Add(conduitConnectable.Element.Id);
                            }
                        }

                        preprocessor.CheckoutElements(_document, elements);
                    }

                    List<Connection> connections = new List<Connection>();

                    // Each graph is anchored on the element of its first connectable and updated
                    // in the first-pass mode (true). Results are collected in connections for the
                    // second pass.
                    foreach (SystemGraph systemGraph in systemGraphsModified)
                    {
                        Element element = _document.GetElement(systemGraph.GetFirstConnectableUniqueId());
                        UpdateEquipmentConnectorFromRevitSystemGraph(element, configuration, systemGraph,
                            sourceDocumentIndex, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, preprocessor, ref connections, true, ref sourceMessages);
                    }

                    // handle unmatched connections when location-based node detection is enabled
                    if (Settings.Setup.Instance.AutomaticSchematicNodeDetection)
                    {
                        // With automatic node detection on, connections the first pass did not add
                        // get a second attempt in the other mode (false), reusing the graph and
                        // element stored on each connection.
                        foreach (Connection connection in connections.Where(c => !c.Added))
                        {
                            UpdateEquipmentConnectorFromRevitSystemGraph(connection.Element, configuration, connection.SystemGraph,
                                sourceDocumentIndex, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, preprocessor, ref connections, false, ref sourceMessages);
                        }
                    }

                    // update supply connections
                    UpdateSupplyConnectionsFromRevit(sourceDocumentIndex, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds);

                    // The proximity view must be deleted inside the transaction that created or
                    // found it. With the persistent setting on, it stays in the model for the next
                    // batch.
                    if (!Settings.Setup.Instance.Persistent3DView)
                        _document.Delete(_rayTracingView.Id);

                    // The field is cleared in both cases; the next batch looks the view up or
                    // creates it again.
                    _rayTracingView = null;

                    // This applies every queued parameter write, including those queued by
                    // GetDataToSetElementToFromBasedAndRunId. Its result decides whether the
                    // transaction commits.
                    ElementParameterUpdateManager.ParameterUpdateResult updateResult = ElementParameterUpdateManager.Instance.ExecuteElementUpdates(_document, preprocessor);
                    if (updateResult.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.PartialSuccess)
                    {
                        List<string> failedElementInformation = new List<string>();
                        foreach (Element failedElement in updateResult.WorksharingElementFailures)
                        {
                            // Each failed element is listed as "id:name:category"; a null id or
                            // category prints as an empty part.
                            failedElementInformation.Add(
                                failedElement.Id?.ToString() + ":" + failedElement.Name + ":" + failedElement.Category?.ToString());
                        }
                        var msgbox = new Helpers.WireWorksMessageBox("WireWorks Parameter Update Manager",
                            "The following items were not updated due to worksharing conflicts:", failedElementInformation, true,
                            "Click yes to continue partially updated, or click no to rollback changes");
                        msgbox.ShowDialog();
                        // Yes keeps the partial update. Any other result from the dialog rolls
                        // back the whole batch, including the schematic changes made above.
                        if (msgbox.Result == MessageBoxResult.Yes)
                            transaction.Commit();
                        else
                            transaction.RollBack();
                    }
                    else if (updateResult.Result ==
                             ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.Failure)
                    {
                        // Total failure is not offered as a choice: the user is told and the
                        // transaction is always rolled back.
                        MessageBox.Show(
                            "The current operation failed while updating parameters. All changes are being rolled back. Please try the command again",
                            "Failed to Update Parameters", MessageBoxButton.OK, MessageBoxImage.Warning);
                        transaction.RollBack();
                    }
                    else
                    {
                        // Success and any other result value commit.
                        transaction.Commit();
                    }
                }

                // Runs after the using block, so the diagram is redrawn from the in-memory project
                // even when the Revit changes were rolled back.
                RebuildCurrentDiagram();
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is shown to the user as well as
                // logged.
                Calrerel.MepSystems.Logging.LoggerExtensions.Error(LogManager.Logger, ex, "There was an unexpected error in SchematicControl.OnRevitDocumentChange().");
                MessageBox.Show("There was an unexpected error in SchematicControl.OnRevitDocumentChange().\n\n" + ex.ToString(), "VALRELIO WireWorks");
            }
        }

        /// <summary>
        /// Appends ids not already present, keeping order. List.Contains makes this a linear scan
        /// per id, and it keeps the list free of duplicates after the Union above.
        /// </summary>
        private void AddUniqueElementIds(List<ElementId> elementIds, IEnumerable<ElementId> elementIdEnumerable)
        {
            foreach (ElementId elementId in elementIdEnumerable)
            {
                if (!elementIds.Contains(elementId))
                {
                    elementIds.Add(elementId);
                }
            }
        }

        /// <summary>
        /// Collects the Revit elements of every connector that has a Revit source entry naming the
        /// node as its From or To end. The match is by node name, not by key.
        /// </summary>
        private IEnumerable<ElementId> GetConnectionElementIds(EquipmentNode equipmentNode)
        {
            List<ElementId> result = new List<ElementId>();

            // The sorted set removes unique ids shared by several connectors or source entries, so
            // each element is resolved once.
            SortedSet<string> uniqueIds = new SortedSet<string>();
            foreach (EquipmentConnector equipmentConnector in _project.AllEquipmentConnectors.Values)
            {
                foreach (SourceInformationConnector sourceInformation in equipmentConnector.RevitSourceInformation)
                {
                    if (sourceInformation.FromName == equipmentNode.Name || sourceInformation.ToName == equipmentNode.Name)
                    {
                        foreach (string uniqueId in sourceInformation.UniqueIds)
                        {
                            uniqueIds.Add(uniqueId);
                        }
                    }
                }
            }

            // Empty ids are skipped, and ids that do not resolve to a valid element in the current
            // document are dropped.
            foreach (string uniqueId in uniqueIds)
            {
                if (!string.IsNullOrEmpty(uniqueId))
                {
                    Element element = _document.GetElement(uniqueId);
                    if (element != null && element.IsValidObject)
                    {
                        result.Add(element.Id);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the key of a node removed because of this element, or "" if none was removed. If
        /// several nodes go, the last one's key is returned.
        /// </summary>
        private string OnRevitElementDeleted(ElementId elementId)
        {
            string result = "";

            // A deleted element can no longer be fetched for its UniqueId, so the id-to-UniqueId
            // map recorded at registration is the only way to find its schematic data. Untracked
            // ids return "" with no effect.
            if (_elementIdToUniqueIdMap.ContainsKey(elementId.IntegerValue))
            {
                string uniqueId = _elementIdToUniqueIdMap[elementId.IntegerValue];
                if (!string.IsNullOrEmpty(uniqueId))
                {
                    List<EquipmentNode> deletedNodes = new List<EquipmentNode>();
                    List<EquipmentConnector> deletedConnectors = new List<EquipmentConnector>();
                    // The project removes the reference and reports which nodes and connectors
                    // disappeared as a result; each one is then removed from the dialog.
                    _project.DeleteRevitReference(uniqueId, ref deletedNodes, ref deletedConnectors);
                    foreach (EquipmentNode node in deletedNodes)
                    {
                        result = node.Key;
                        DeleteEquipmentNode(node);
                    }

                    foreach (EquipmentConnector connector in deletedConnectors)
                    {
                        DeleteEquipmentConnector(connector);
                    }
                }
                // The map entry is removed even when the stored UniqueId was empty, so a later
                // deletion of the same id is a no-op.
                _elementIdToUniqueIdMap.Remove(elementId.IntegerValue);
            }

            return result;
        }

        /// <summary>
        /// Registers an added or modified element. The id-to-UniqueId mapping is recorded for every
        /// element that resolves. Node updates happen only for junction boxes and for elements in
        /// an active equipment category, in electrical fixtures or in rooms.
        /// </summary>
        private void OnRevitElementModified(ElementId elementId, ref Dictionary<Document, List<ElementId>> validPanelAndRoomElementIds, ref Dictionary<Document, List<ElementId>> validJunctionBoxElementIds,
            ref List<SystemGraph> systemGraphsModified, bool bIsModify, Dictionary<string, string> mapNewNameToOldNameForModifiedNodes, bool bNeedTransaction)
        {
            Element element = null;
            // A failed lookup is logged at info level and treated as a missing element, so one bad
            // id does not stop the batch.
            try
            {
                element = _document.GetElement(elementId);
            }
            catch (Exception ex)
            {
                LoggerExtensions.InfoFormat(LogManager.Logger, "Could not get element id {0}: {1}", elementId, ex.Message);
                element = null;
            }

            if (element == null)
                return;

            // Recorded before the category check, so even elements that are not nodes can later be
            // resolved by OnRevitElementDeleted.
            _elementIdToUniqueIdMap[element.Id.IntegerValue] = element.UniqueId;

            // Lazy fill: the first call in a batch scans the document, and later calls reuse the
            // lists through the ref parameters.
            if (validPanelAndRoomElementIds == null || validJunctionBoxElementIds == null)
                GetValidJunctionElementIdsFromRevitDocument(_document, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds);

            // The junction-box lookup uses the current document's entry. The category checks read
            // the element's category id, and an element with no category can only qualify as a
            // junction box.
            if (validJunctionBoxElementIds[_document].Contains(element.Id) || (element.Category != null &&
                (Calrerel.Electrical.Revit.Settings.Setup.Instance.IsActiveEquipmentCategory(element.Category.Id.IntegerValue)
                 || (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ElectricalFixtures
                     || element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Rooms))))
            {
                // found equipment node, make sure it is updated or added
                int sourceDocumentIndex = Project.SourceDocumentIndexOf(element.Document.PathName);

                // The index comes from the element's own document path, and the old-name map is
                // passed through so a renamed node can be updated instead of duplicated.
                UpdateEquipmentNodeFromRevitElement(element, sourceDocumentIndex, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, bIsModify, mapNewNameToOldNameForModifiedNodes);
            }
        }

        /// <summary>
        /// Does nothing without an open dialog. Otherwise percent complete and warnings are
        /// recomputed before the redraw, so the diagram shows current values.
        /// </summary>
        internal void RebuildCurrentDiagram()
        {
            if (Dialog != null)
            {
                CalculatePercentComplete();
                Dialog.RebuildCurrentDiagram(true);
            }
        }

        /// <summary>
        /// Both delete helpers forward to the dialog only when one is open. The project model has
        /// already been updated by the caller.
        /// </summary>
        internal void DeleteEquipmentNode(EquipmentNode node)
        {
            if (Dialog != null)
            {
                Dialog.DeleteEquipmentNode(node);
            }
        }

        internal void DeleteEquipmentConnector(EquipmentConnector connector)
        {
            if (Dialog != null)
            {
                Dialog.DeleteEquipmentConnector(connector);
            }
        }

        /// <summary>
        /// Does nothing without a project. Warnings are refreshed here together with percent
        /// complete.
        /// </summary>
        public void CalculatePercentComplete()
        {
            if (_project != null)
            {
                // The cast to int drops any fraction, so a computed 87.9 shows as 87.
                PercentComplete = (int)_project.CalculatePercentComplete();
                UpdateReconcileWarningMessages();
            }
        }

        /// <summary>
        /// Rebuilds the reconcile warnings on every node and connector by comparing mapped Revit
        /// parameter values with Excel-import source data. Existing warnings are always cleared
        /// first, so stale ones never survive a rebuild.
        /// </summary>
        private void UpdateReconcileWarningMessages()
        {

            if (_project == null || _document == null)
            {
                return;
            }

            ExcelImportConfiguration excelImportConfiguration = _project.GetConfiguration();
            if (excelImportConfiguration == null || excelImportConfiguration.WorksheetMap == null)
            {
                return;
            }

            WorksheetMap worksheetMap = excelImportConfiguration.WorksheetMap;

            // Do not perform any comparisons if no mappings have been made.
            bool bWorksheetMapWillPerformAnyMapping = true;

            // Comparisons are turned off only when carrier size has no target and every listed
            // parameter mapping is empty. The total-conduit-length mapping may be null and is then
            // treated as empty.
            if (!worksheetMap.CarrierSizeMapping.HasTarget)
            {
                if (string.IsNullOrEmpty(worksheetMap.CarrierTypeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.DestinationLocationMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.EquipmentDestinationMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.EquipmentOriginMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.EquipmentSizeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.FeederSetsMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.FeederTagMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.GroundSizeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.InstallationTypeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.OriginLocationMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.PanelAicRatingMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.PanelFeedLocationMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.PanelTypeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.RunIDMapping.ParameterName) &&
                    ((worksheetMap.TotalConduitLengthMapping == null) ||
                     (string.IsNullOrEmpty(worksheetMap.TotalConduitLengthMapping.ParameterName))) &&
                    string.IsNullOrEmpty(worksheetMap.VoltageMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.WireDatabaseMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.WireQuantityMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.WireSizeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.WireTypeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.WireInsulationMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.PhaseWireQuantityMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.PhaseWireSizeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.PhaseWireTypeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.PhaseWireInsulationMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.NeutralWireQuantityMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.NeutralWireSizeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.NeutralWireTypeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.NeutralWireInsulationMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.GroundQuantityMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.GroundSizeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.GroundTypeMapping.ParameterName) &&
                    string.IsNullOrEmpty(worksheetMap.GroundInsulationMapping.ParameterName))
                {
                    bWorksheetMapWillPerformAnyMapping = false;
                }
            }

            // Null entries in the project's node table are skipped.
            foreach (EquipmentNode equipmentNode in _project.AllEquipmentNodes.Values)
            {
                if (equipmentNode == null)
                {
                    continue;
                }

                // Cleared before the mapping check, so turning all mappings off also removes old
                // warnings.
                equipmentNode.ReconcileWarnings.Clear();

                if (!bWorksheetMapWillPerformAnyMapping)
                {
                    continue;
                }

                System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> uniqueHandlesDict = equipmentNode.AllRevitUniqueHandles();

                // Only the first source document's handle list is tested for emptiness. A node
                // whose first list is empty is skipped even if other documents list handles.
                if (uniqueHandlesDict.Keys.Count == 0 || uniqueHandlesDict[uniqueHandlesDict.Keys.First()].Count == 0)
                {
                    continue;
                }

                SourceInformationNode nodeSourceInformation = null;
                // The first Excel-import entry that is node information is used. Nodes with no
                // such entry have nothing to compare and are skipped.
                foreach (SourceInformationBase sourceInformation in equipmentNode.SourceInformation)
                {
                    if (sourceInformation.SourceType != SourceType.ExcelImport)
                    {
                        continue;
                    }
                    nodeSourceInformation = sourceInformation as SourceInformationNode;
                    if (nodeSourceInformation != null)
                    {
                        break;
                    }
                }

                if (nodeSourceInformation == null)
                {
                    continue;
                }

                // Handles are grouped by source document, and each group is resolved in its own
                // document, unlike connectors, which are resolved only in the current document.
                foreach (System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<string>> uniqueHandlePair in uniqueHandlesDict)
                {
                    Document docObject = GetDocumentForProjectSourceDocument(uniqueHandlePair.Key);
                    foreach (string uniqueHandle in uniqueHandlePair.Value)
                    {
                        Element revitElement = docObject.GetElement(uniqueHandle);
                        if (revitElement == null || !revitElement.IsValidObject)
                        {
                            continue;
                        }

                        CheckForWarningsNode(revitElement, equipmentNode, nodeSourceInformation, worksheetMap);
                    }
                }
            }

            // Connectors follow the same clear-then-check pattern as nodes.
            foreach (EquipmentConnector equipmentConnector in _project.AllEquipmentConnectors.Values)
            {
                if (equipmentConnector == null)
                {
                    continue;
                }

                equipmentConnector.ReconcileWarnings.Clear();

                if (!bWorksheetMapWillPerformAnyMapping)
                {
                    continue;
                }

                // Connectors with no Revit handles at all are skipped.
                if (equipmentConnector.AllRevitUniqueHandles().Count == 0)
                {
                    continue;
                }

                foreach (SourceInformationBase sourceInformationBase in equipmentConnector.ExcelSourceInformation)
                {
                    SourceInformationConnector excelSourceInformation = sourceInformationBase as SourceInformationConnector;
                    if (excelSourceInformation == null)
                    {
                        continue;
                    }

                    foreach (SourceInformationBase revitSourceInformationBase in equipmentConnector.RevitSourceInformation)
                    {
                        SourceInformationConnector revitSourceInformation = revitSourceInformationBase as SourceInformationConnector;
                        if (revitSourceInformation == null)
                        {
                            continue;
                        }
                        // An Excel entry is compared only with Revit entries that have the same
                        // run id. For example, Excel run "R1" is checked against the Revit
                        // elements of run "R1" only.
                        if (revitSourceInformation.RunID != excelSourceInformation.RunID)
                        {
                            continue;
                        }
                        foreach (string revitUniqueId in revitSourceInformation.UniqueIds)
                        {
                            // Unique ids are looked up in the current document only; ids that do
                            // not resolve there are skipped.
                            Element revitElement = _document.GetElement(revitUniqueId);
                            if (revitElement == null || !revitElement.IsValidObject)
                            {
                                continue;
                            }

                            CheckForWarningsConnector(revitElement, equipmentConnector, excelSourceInformation, revitSourceInformation, worksheetMap);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares five mapped node parameters with the Excel values. A warning is added only when
        /// the element has the parameter and its value differs by exact, case-sensitive string
        /// comparison.
        /// </summary>
        private void CheckForWarningsNode(Element element, EquipmentNode node, SourceInformationNode siNode, WorksheetMap worksheetMap)
        {
            if (element == null || node == null || siNode == null || worksheetMap == null)
            {
                return;
            }

            string parameterValue = "";
            // The out value is reused for each check, and a failed lookup adds no warning.
            // Duplicate-free insertion matters because a node may have several Revit elements
            // producing the same message.
            if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, worksheetMap.EquipmentSizeMapping.ParameterName, out parameterValue) && parameterValue != siNode.EquipmentSizeLabel)
            {
                AddWarningToListWithoutDuplicates(node.ReconcileWarnings, String.Format("Equipment Size does not match:  Revit='{0}' Excel='{1}'", parameterValue, siNode.EquipmentSizeLabel));
            }

            if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, worksheetMap.PanelAicRatingMapping.ParameterName, out parameterValue) && parameterValue != siNode.PanelAicRating)
            {
                AddWarningToListWithoutDuplicates(node.ReconcileWarnings, String.Format("Panel AIC Rating does not match:  Revit='{0}' Excel='{1}'", parameterValue, siNode.PanelAicRating));
            }
            if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, worksheetMap.PanelFeedLocationMapping.ParameterName, out parameterValue) && parameterValue != siNode.PanelFeedLocation)
            {
                AddWarningToListWithoutDuplicates(node.ReconcileWarnings, String.Format("Panel Feed Location does not match:  Revit='{0}' Excel='{1}'", parameterValue, siNode.PanelFeedLocation));
            }
            if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, worksheetMap.PanelTypeMapping.ParameterName, out parameterValue) && parameterValue != siNode.PanelType)
            {
                AddWarningToListWithoutDuplicates(node.ReconcileWarnings, String.Format("Panel Type does not match:  Revit='{0}' Excel='{1}'", parameterValue, siNode.PanelType));
            }
            // Example: Revit "480V" and Excel "480" add "Voltage does not match:  Revit='480V'
            // Excel='480'".
            if (Calrerel.Revit.Common.ParameterHelper.LookupParameterValue(element, worksheetMap.VoltageMapping.ParameterName, out parameterValue) && parameterValue != siNode.Voltage)
            {
                AddWarningToListWithoutDuplicates(node.ReconcileWarnings, String.Format("Voltage does not match:  Revit='{0}' Excel='{1}'", parameterValue, siNode.Voltage));
            }

        }

        /// <summary>
        /// Treats null and empty as the same value: ("", null) is true and ("a", null) is false.
        /// Two non-empty strings are compared ordinally.
        /// </summary>
        private static bool StringsAreEqual(string string1, string string2)
        {
            if (String.IsNullOrEmpty(string1))
            {
                if (String.IsNullOrEmpty(string2))
                {
                    return true;
                }

                return false;
            }

            // When string1 is empty, the first branch has already returned, so this branch decides
            // only the case of a non-empty string1 against an empty string2.
            if (String.IsNullOrEmpty(string2))
            {
                if (String.IsNullOrEmpty(string1))
                {
                    return true;
                }

                return false;
            }
            return (string1 == string2);
        }

        #endregion Public Methods
    }
}
