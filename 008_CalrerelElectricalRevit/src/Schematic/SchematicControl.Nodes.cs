/*
 * Keeps the schematic's equipment nodes and connectors in `_project` in step with Revit elements.
 * UpdateEquipmentNodeFromRevitElement finds or creates a node under the element's panel or
 * junction box name, attaches or reuses a Revit source record for that element and document index,
 * and copies level, space, room, splice flag and wire makeup length. During a modify it calls
 * UpdateConnectorsForNodeOnModify, which retraces each connector touching the node through a
 * system graph and fills blank end names. UpdateConnectorSourceInfo builds or refreshes a
 * connector's Revit source record from a system graph, reading mapped feeder values from the
 * anchor conduit with Excel fallbacks, and then passes the record to a Wire built by
 * GetWireManager. All of these share `_project`, `_document`, the static place-part fields on
 * ElectricalApplication and the Setup.Instance settings.
 */
#region Namespaces

#region .Net Namespaces

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Calrerel.MepSystems.Model;
using Calrerel.Electrical.Revit.Model;
using Calrerel.Electrical.Revit.ParameterDefinitions;
using Calrerel.Electrical.Revit.Revit;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.Electrical.Revit.WirePull;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Logging;
using Calrerel.Revit.Common;
using Calrerel.Revit.MepSystems.Model;

#endregion

#endregion

namespace Calrerel.Electrical.Revit.Schematic
{
    public partial class SchematicControl : INotifyPropertyChanged
    {
        #region Methods

        /// <summary>
        /// Updates the equipment node from revit element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="iSourceDocumentIndex">The source document index.</param>
        /// <param name="validPanelAndRoomElementIds">The valid panel and room element ids.</param>
        /// <param name="validJunctionBoxElementIds">The valid junction box element ids.</param>
        /// <param name="bIsModify">If element is being modified.</param>
        /// <param name="mapNewNameToOldNameForModifiedNodes">For modified nodes, maps new name to old name.</param>
        /// <returns>Returns <c>true</c> if the revit element is an electrical panel or electrical device (and therefore will be represented by the EquipmentNode);otherwise <c>false</c>.</returns>
        private bool UpdateEquipmentNodeFromRevitElement(Element element,
            int iSourceDocumentIndex,
            ref Dictionary<Document, List<ElementId>> validPanelAndRoomElementIds,
            ref Dictionary<Document, List<ElementId>> validJunctionBoxElementIds, bool bIsModify,
            Dictionary<string, string> mapNewNameToOldNameForModifiedNodes)
        {
            // Check if we should assign a name to this element if it will be placed soon
            if (ElectricalApplication._bInPlacePart && !string.IsNullOrEmpty(ElectricalApplication._sPlacePartName))
            {
                // This runs before the name lookup below. AssignNodeNameToElement clears both
                // static place-part fields as its first step, so a pending name is applied to at
                // most one element, even when writing it fails.
                this.AssignNodeNameToElement(element, ElectricalApplication._sPlacePartName);
            }

            // A null or empty name means the element is not represented by an equipment node, and
            // the method returns false without touching `_project`.
            string sNodeKeyName = GetPanelOrJunctionBoxName(element);
            if (!string.IsNullOrEmpty(sNodeKeyName))
            {
                EquipmentNode node = null;
                // Nodes are shared through AllEquipmentNodes by name key. An existing node is
                // reused, so several elements with the same name, from one or more source
                // documents, merge into one node.
                if (_project.AllEquipmentNodes.ContainsKey(sNodeKeyName))
                {
                    node = _project.AllEquipmentNodes[sNodeKeyName];
                }
                else
                {
                    node = new EquipmentNode(_project);
                    // A node created from a Room gets an empty display Name, but it is still
                    // stored under sNodeKeyName in AllEquipmentNodes.
                    if (element is Room)
                    {
                        node.Name = String.Empty;
                    }
                    else
                    {
                        node.Name = sNodeKeyName;
                    }
                    _project.AllEquipmentNodes[sNodeKeyName] = node;
                }

                // The record is matched on both the source document index and the element's
                // UniqueId. Repeated updates of the same element therefore reuse one record, and a
                // new record is added only when no match exists or the match is not a
                // SourceInformationNode.
                SourceInformationNode sin = node.RevitSourceInformation.FirstOrDefault(x => x.SourceDocumentIndex == iSourceDocumentIndex && x.UniqueIds.Contains(element.UniqueId)) as SourceInformationNode;
                if (sin == null)
                {
                    sin = new SourceInformationNode(node) { SourceType = SourceType.Revit, SourceDocumentIndex = iSourceDocumentIndex };
                    sin.UniqueIds.Add(element.UniqueId);
                    node.SourceInformation.Add(sin);
                }

                // The element id is refreshed on every call and stored as the decimal text of its
                // integer value.
                sin.ElementId = element.Id.IntegerValue.ToString();

                int iTempWiresSpliced = 0;
                // IsSpliced changes only when the spliced parameter can be read as an integer, and
                // any nonzero value counts as spliced; for example, 2 gives true and 0 gives
                // false. If the lookup fails, the previous flag is kept.
                if (ParameterHelper.LookupParameterValueAsInteger(element, WirePullDefinition.IsSplicedParameterName, out iTempWiresSpliced))
                {
                    sin.IsSpliced = iTempWiresSpliced != 0;
                }

                // The level is resolved through `_document`. When the element has no level, or the
                // lookup returns null, the node keeps its previous Level.
                if (element.LevelId != ElementId.InvalidElementId)
                {
                    Element theLevel = _document.GetElement(element.LevelId);
                    if (theLevel != null)
                    {
                        node.Location.Level = theLevel.Name;
                    }
                }

                // A family instance supplies its zone from its Space name and its room from its
                // Room name. A Room element supplies its Number, not its name, as the room.
                FamilyInstance fiElectricalEquipment = element as FamilyInstance;
                Room roomElement = element as Room;
                if (fiElectricalEquipment != null)
                {
                    // Any exception here is swallowed, so assignments after the throwing one are
                    // skipped. For example, if reading Space throws, Room and
                    // TotalWireMakeupLength keep their earlier values.
                    try
                    {
                        if (fiElectricalEquipment.Space != null)
                        {
                            node.Location.Zone = fiElectricalEquipment.Space.Name;
                        }
                        if (fiElectricalEquipment.Room != null)
                        {
                            node.Location.Room = fiElectricalEquipment.Room.Name;
                        }

                        // The makeup length is computed only for family instances. Room-backed
                        // records never get a value here.
                        sin.TotalWireMakeupLength = GetWireMakeupLength(element);
                    }
                    catch (Exception)
                    {
                        //Ignore possible exception doing the incorrect thing for location information
                    }
                }
                else if (roomElement != null)
                {
                    node.Location.Room = roomElement.Number;
                }
                // Connector end names are re-derived only on a modify, after the node's own fields
                // are already current.
                if (bIsModify)
                {
                    this.UpdateConnectorsForNodeOnModify(element, node, mapNewNameToOldNameForModifiedNodes);
                }
                // The notification is raised once, after every node field has been set, so
                // listeners see a complete update.
                node.NotifyPropertiesChanged();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Assign the EquipmentNode name to the element in Revit.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="sPlacePartName">Name of the part to place.</param>
        private void AssignNodeNameToElement(Element element, string sPlacePartName)
        {
            // The place-part state is cleared before any parameter is tried. A failed or unmatched
            // write therefore does not leave the name pending for the next element.
            ElectricalApplication._bInPlacePart = false;
            ElectricalApplication._sPlacePartName = "";

            // Each configured panel parameter is tried in order. The first one that exists on the
            // element and is written without an exception ends the method, so only one parameter
            // receives the name. A failure is logged and the loop moves on to the next parameter.
            foreach (SetupParameter sp in Setup.Instance.SelectedParametersPanel)
            {
                var param = ParameterHelper.LookupParameter(element, sp.Name);
                if (param != null && _document != null)
                {
                    // Revit may have crashed placing this so try/catch
                    try
                    {
                        // If the document is already open for modification, the value is set
                        // directly inside the caller's transaction. Otherwise the write is wrapped
                        // in its own transaction, because Revit rejects changes made outside one.
                        if (_document.IsModifiable == true)
                        {
                            param.Set(sPlacePartName);
                            // Regenerate makes the new parameter value part of the model before
                            // later reads.
                            _document.Regenerate();
                        }
                        else
                        {
                            using (var trans = new Transaction(_document, "VALRELIO WireWorks Schematic Place Part"))
                            {
                                trans.Start();

                                param.Set(sPlacePartName);
                                _document.Regenerate();
                                TransactionStatus transStatus = trans.Commit();
                            }
                        }
                        // Returning here stops the loop after the first successful write.
                        return;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error(ex, $"There was an unexpected error in SchematicControl.AssignNodeNameToElement().");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the wire makeup length.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>System.Double.</returns>
        private double GetWireMakeupLength(Element element)
        {
            // The value from Setup is the default. It is returned unchanged when neither the
            // element's type nor the element itself supplies a makeup value.
            double iWireMakeupLength = Setup.Instance.WireMakeupLengthValue;
            bool bMakeupValueFound = false;
            var typeId = element.GetTypeId();
            if (typeId != ElementId.InvalidElementId)
            {
                Element elementType = this.Document.GetElement(typeId);
                if (elementType != null)
                {
                    // The type's parameters are checked first. A match needs the makeup name, the
                    // Number data type and a value, and the first match wins.
                    foreach (Parameter param in elementType.Parameters)
                    {
                        if (param.Definition.Name == WirePullDefinition.WireMakeupParameterName &&
                            param.Definition.GetDataType() == SpecTypeId.Number &&
                            param.HasValue)
                        {
                            iWireMakeupLength = param.AsDouble();
                            bMakeupValueFound = true;
                            break;
                        }
                    }
                }
            }
            // The fallback lookup on the element runs only when the type gave nothing, and it does
            // not check the data type. For example, a type value of 1.5 returns 1.5; no type value
            // with an element value of 2.0 returns 2.0; neither returns the Setup default.
            if (bMakeupValueFound == false)
            {
                Parameter paramTypeLength = ParameterHelper.LookupParameter(element, WirePullDefinition.WireMakeupParameterName);
                if (paramTypeLength != null && paramTypeLength.HasValue)
                {
                    iWireMakeupLength = paramTypeLength.AsDouble();
                }
            }
            return iWireMakeupLength;
        }

        /// <summary>
        /// Re-derives end names for every connector that touches a node whose element was modified.
        /// It rebuilds each connector's run as a system graph and writes the node's current key
        /// into a blank end when a graph end resolves to that node.
        /// </summary>
        private void UpdateConnectorsForNodeOnModify(Element element, EquipmentNode node,
            Dictionary<string, string> mapNewNameToOldNameForModifiedNodes)
        {
            // If any required object is missing, the method does nothing, and no connector is
            // changed or notified.
            if (_project == null || _document == null || element == null || node == null)
            {
                return;
            }

            // After a rename, connectors still refer to the old name, so the old key from the map
            // is used to find them and to compare their ends, while node.Key is the name written.
            // For example, with the map {"P2": "P1"} and node.Key "P2", connectors touching "P1"
            // are found and blank ends receive "P2".
            string sNodeKey = node.Key;
            if (mapNewNameToOldNameForModifiedNodes != null)
            {
                if (mapNewNameToOldNameForModifiedNodes.ContainsKey(node.Key))
                {
                    sNodeKey = mapNewNameToOldNameForModifiedNodes[node.Key];
                }
            }

            // The detection setting is read once and passed to every CalculatePanelsAndJunctions
            // call below.
            bool bAutomaticFeederDetection = Setup.Instance.AutomaticSchematicNodeDetection;

            List<EquipmentConnector> connectorsThatHaveChanged = _project.FindConnectorsThatConnectToNode(sNodeKey);
            foreach (EquipmentConnector connector in connectorsThatHaveChanged)
            {
                // The dictionaries are rebuilt for each connector because
                // CalculatePanelsAndJunctions takes them by ref. The panel list for the element's
                // document holds only the modified element.
                Dictionary<Document, List<ElementId>> validPanelAndRoomElementIds = new Dictionary<Document, List<ElementId>>();
                Dictionary<Document, List<ElementId>> validJunctionBoxElementIds = new Dictionary<Document, List<ElementId>>();
                Dictionary<Document, List<ElementId>> sourceElementsToIgnore = new Dictionary<Document, List<ElementId>>(); //Empty for this case

                // A room and any other element are both entered as panel-and-room ends.
                validPanelAndRoomElementIds[element.Document] = new List<ElementId>();
                validPanelAndRoomElementIds[element.Document].Add(element.Id);

                foreach (SourceInformationBase si in connector.RevitSourceInformation)
                {
                    SourceInformationConnector sic = si as SourceInformationConnector;
                    if (sic != null)
                    {
                        // Only records with a blank end, or with an end equal to the old key, are
                        // retraced. Records that name other equipment at both ends are left as
                        // they are.
                        if (string.IsNullOrEmpty(sic.FromName) || string.IsNullOrEmpty(sic.ToName) ||
                            sic.FromName == sNodeKey || sic.ToName == sNodeKey)
                        {
                            List<string> uids = sic.UniqueIds;
                            if (uids.Count > 0)
                            {
                                List<ElementId> listStartElementIds = new List<ElementId>();
                                // The trace starts from one element id taken from the record's
                                // UniqueIds.
                                listStartElementIds.Add(GetFirstValidElementIdFromUniqueIds(uids));

                                // The graph configuration passes null for everything except the
                                // conduit connectable factory, which is given the flex pipe
                                // category from Setup.
                                List<SystemGraph> systemGraphs = Calrerel.Revit.MepSystems.Model.SystemGraphHelper.GetSystemGraphs(_document, LogManager.Logger, new SystemGraphConfiguration(null, null, null, null,
                                        new WireWorksConduitConnectableFactory(ConduitHelper.Instance, null, Setup.Instance.CategoryFlexPipe)),
                                    listStartElementIds);
                                // Only a single resulting graph is used. Zero graphs or several
                                // graphs leave the record unchanged.
                                if (systemGraphs.Count == 1)
                                {
                                    SystemGraph systemGraph = systemGraphs[0];

                                    Element node1 = null;
                                    Element node2 = null;
                                    bool bHaveEndsDueToGeometry = false;

                                    // Panels and junction boxes are searched between the graph's
                                    // anchor connectable and its last connectable. The elements
                                    // found become node1 and node2.
                                    CalculatePanelsAndJunctions(systemGraph.SystemNode.AnchorConnectable, systemGraph.LastConnectable(),
                                        ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, ref sourceElementsToIgnore, out node1, out node2, bAutomaticFeederDetection, out bHaveEndsDueToGeometry);
                                    if (node1 != null || node2 != null)
                                    {
                                        string node1name = GetPanelOrJunctionBoxName(node1);
                                        string node2name = GetPanelOrJunctionBoxName(node2);
                                        // node1 is tested before node2, and only an end that
                                        // resolves to the current key is written, filling From
                                        // first and then To. For example, with From "" and To
                                        // "P3", a node2 named like node.Key sets From. An end that
                                        // already holds a name, including the old key, is never
                                        // overwritten here.
                                        if (node1name == node.Key)
                                        {
                                            if (string.IsNullOrEmpty(sic.FromName))
                                            {
                                                sic.FromName = node1name;
                                            }
                                            else if (string.IsNullOrEmpty(sic.ToName))
                                            {
                                                sic.ToName = node1name;
                                            }
                                        }
                                        else if (node2name == node.Key)
                                        {
                                            if (string.IsNullOrEmpty(sic.FromName))
                                            {
                                                sic.FromName = node2name;
                                            }
                                            else if (string.IsNullOrEmpty(sic.ToName))
                                            {
                                                sic.ToName = node2name;
                                            }
                                        }
                                    }
                                    else if (Project.IsJBoxName(sNodeKey)) //Node was a JBox but does not connect to anything
                                    {
                                        //remove it
                                        if (sic.FromName == sNodeKey)
                                        {
                                            sic.FromName = string.Empty;
                                        }
                                        else if (sic.ToName == sNodeKey)
                                        {
                                            sic.ToName = string.Empty;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Each connector is notified once, after all of its Revit source records have been
                // processed.
                connector.NotifyPropertiesChanged();
            }
        }

        /// <summary>
        /// Updates the connector source information.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="iSourceDocumentIndex">Index of the source document.</param>
        /// <param name="systemGraph">The system graph.</param>
        /// <param name="node1nameGeoFound">The first name from geometry.</param>
        /// <param name="node2nameGeoFound">The second name from geometry.</param>
        /// <param name="runId">The run id given when the graph was updated.</param>
        /// <param name="workSharingFailuresPreprocessor">The work sharing failures preprocessor.</param>
        private void UpdateConnectorSourceInfo(EquipmentConnector connector, int iSourceDocumentIndex, SystemGraph systemGraph, string node1nameGeoFound, string node2nameGeoFound, string runId, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            Calrerel.Electrical.Revit.Model.WireWorksConduitConnectable wwcc = null;
            // The existing record is matched by document index and the start connectable's
            // UniqueId. When a record is found, the carrier and mapping block below is skipped,
            // wwcc stays null, and only geometry, end names and limits are refreshed.
            SourceInformationConnector sic = connector.RevitSourceInformation.FirstOrDefault(x => x.SourceDocumentIndex == iSourceDocumentIndex && x.UniqueIds.Contains(systemGraph.StartConnectable.UniqueId)) as SourceInformationConnector;
            if (sic == null)
            {
                sic = new SourceInformationConnector(connector) { SourceType = SourceType.Revit, SourceDocumentIndex = iSourceDocumentIndex };
                // A new record stores the UniqueIds of every connectable in the graph.
                // GetWireManager later resolves each of these to build the Wire.
                sic.UniqueIds.AddRange(systemGraph.GetAllConnectableUniqueIds());
                connector.SourceInformation.Add(sic);

                if (systemGraph.SystemNode != null)
                {
                    // wwcc is set only when the anchor is a WireWorksConduitConnectable. Any other
                    // anchor type leaves it null, and the carrier and mapping steps are then
                    // skipped.
                    wwcc = systemGraph.SystemNode.AnchorConnectable as Calrerel.Electrical.Revit.Model.WireWorksConduitConnectable;
                }
                if (wwcc != null)
                {
                    // A FlexPipe anchor is recorded as flex conduit and any other anchor as
                    // conduit. In both cases the size comes from the anchor's nominal diameter.
                    if (wwcc.Element is FlexPipe)
                    {
                        sic.CarrierType = CarrierType.FlexConduit;
                    }
                    else
                    {
                        sic.CarrierType = CarrierType.Conduit;
                    }
                    sic.CarrierSize = wwcc.NominalDiameter;

                    // Mapped values are read only when a default feeder configuration and its
                    // worksheet map both exist. Otherwise the record keeps only its carrier type
                    // and size from this block.
                    ExcelImportConfiguration eic = Setup.Instance.GetDefaultFeederConfiguration();
                    if (eic != null && eic.WorksheetMap != null)
                    {
                        if (systemGraph.SystemNode != null)
                        {
                            //Set RunID (set this before setting the feeder sets in case they default to this value which happens if nothing to map back to, and FeederSets is missing or zero or one)
                            if (eic.WorksheetMap.RunIDMapping != null && eic.WorksheetMap.RunIDMapping.HasTarget &&
                                !string.IsNullOrEmpty(eic.WorksheetMap.RunIDMapping.ParameterName))
                            {
                                sic.RunID = wwcc.GetParameterValue(eic.WorksheetMap.RunIDMapping.ParameterName);
                            }
                            // The runId argument is used only when no RunID parameter is mapped or
                            // the mapped value is null or empty.
                            if (string.IsNullOrEmpty(sic.RunID) && !string.IsNullOrEmpty(runId))
                            {
                                sic.RunID = runId;
                            }

                            // The Excel record may match on either the start or the last
                            // connectable, since the two sources can identify the run from
                            // different ends. It supplies the fallback for every field below.
                            SourceInformationConnector siConnectorFromExcel = connector.ExcelSourceInformation.FirstOrDefault(x => x.SourceDocumentIndex == iSourceDocumentIndex && (x.UniqueIds.Contains(systemGraph.StartConnectable.UniqueId) || x.UniqueIds.Contains(systemGraph.LastConnectable().UniqueId))) as SourceInformationConnector;

                            //Set FeederSets
                            if (eic.WorksheetMap.FeederSetsMapping != null && eic.WorksheetMap.FeederSetsMapping.HasTarget)
                            {
                                // The initial 1 is never stored, because TryParse writes 0 on
                                // failure and a successful parse is assigned directly. A value of
                                // "3" gives 3. An unparsable or unnamed parameter falls back to
                                // the Excel value, or leaves FeederSets unchanged when there is no
                                // Excel record.
                                int iFeederSets = 1;
                                if (!string.IsNullOrEmpty(eic.WorksheetMap.FeederSetsMapping.ParameterName) &&
                                    Int32.TryParse(
                                        wwcc.GetParameterValue(eic.WorksheetMap.FeederSetsMapping.ParameterName),
                                        out iFeederSets))
                                {
                                    sic.FeederSets = iFeederSets;
                                }
                                else if (siConnectorFromExcel != null)
                                {
                                    sic.FeederSets = siConnectorFromExcel.FeederSets;
                                }
                            }

                            //FeederTag
                            if (eic.WorksheetMap.FeederTagMapping != null && eic.WorksheetMap.FeederTagMapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.FeederTagMapping.ParameterName))
                            {
                                // Each remaining field follows the same rule: the anchor conduit's
                                // parameter is read first, and the Excel value is used only when
                                // that read is null or empty. For example, an empty tag with an
                                // Excel tag of "A1" stores "A1".
                                sic.FeederTag = wwcc.GetParameterValue(eic.WorksheetMap.FeederTagMapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.FeederTag))
                                {
                                    sic.FeederTag = siConnectorFromExcel.FeederTag;
                                }
                            }

                            //FromLocation
                            if (eic.WorksheetMap.OriginLocationMapping != null && eic.WorksheetMap.OriginLocationMapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.OriginLocationMapping.ParameterName))
                            {
                                // Origin and destination locations are copied as text. They are
                                // separate from FromName and ToName, which are set from the
                                // geometry results later.
                                sic.FromLocation = wwcc.GetParameterValue(eic.WorksheetMap.OriginLocationMapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.FromLocation))
                                {
                                    sic.FromLocation = siConnectorFromExcel.FromLocation;
                                }
                            }

                            //ToLocation
                            if (eic.WorksheetMap.DestinationLocationMapping != null && eic.WorksheetMap.DestinationLocationMapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.DestinationLocationMapping.ParameterName))
                            {
                                sic.ToLocation = wwcc.GetParameterValue(eic.WorksheetMap.DestinationLocationMapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.ToLocation))
                                {
                                    sic.ToLocation = siConnectorFromExcel.ToLocation;
                                }
                            }

                            //CarrierTypeString
                            if (eic.WorksheetMap.CarrierTypeMapping != null && eic.WorksheetMap.CarrierTypeMapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.CarrierTypeMapping.ParameterName))
                            {
                                // This text is kept apart from CarrierType, which was already set
                                // from the anchor element's class.
                                sic.CarrierTypeString = wwcc.GetParameterValue(eic.WorksheetMap.CarrierTypeMapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.CarrierTypeString))
                                {
                                    sic.CarrierTypeString = siConnectorFromExcel.CarrierTypeString;
                                }
                            }

                            //EquipmentSizeLabel
                            if (eic.WorksheetMap.EquipmentSizeMapping != null && eic.WorksheetMap.EquipmentSizeMapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.EquipmentSizeMapping.ParameterName))
                            {
                                sic.EquipmentSizeLabel = wwcc.GetParameterValue(eic.WorksheetMap.EquipmentSizeMapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.EquipmentSizeLabel))
                                {
                                    sic.EquipmentSizeLabel = siConnectorFromExcel.EquipmentSizeLabel;
                                }
                            }

                            //InstallationType
                            if (eic.WorksheetMap.InstallationTypeMapping != null && eic.WorksheetMap.InstallationTypeMapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.InstallationTypeMapping.ParameterName))
                            {
                                sic.InstallationType = wwcc.GetParameterValue(eic.WorksheetMap.InstallationTypeMapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.InstallationType))
                                {
                                    sic.InstallationType = siConnectorFromExcel.InstallationType;
                                }
                            }

                            //PanelAicRating
                            if (eic.WorksheetMap.PanelAicRatingMapping != null && eic.WorksheetMap.PanelAicRatingMapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.PanelAicRatingMapping.ParameterName))
                            {
                                sic.PanelAicRating = wwcc.GetParameterValue(eic.WorksheetMap.PanelAicRatingMapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.PanelAicRating))
                                {
                                    sic.PanelAicRating = siConnectorFromExcel.PanelAicRating;
                                }
                            }

                            //PanelFeedLocation
                            if (eic.WorksheetMap.PanelFeedLocationMapping != null && eic.WorksheetMap.PanelFeedLocationMapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.PanelFeedLocationMapping.ParameterName))
                            {
                                sic.PanelFeedLocation = wwcc.GetParameterValue(eic.WorksheetMap.PanelFeedLocationMapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.PanelFeedLocation))
                                {
                                    sic.PanelFeedLocation = siConnectorFromExcel.PanelFeedLocation;
                                }
                            }

                            //PanelType
                            if (eic.WorksheetMap.PanelTypeMapping != null && eic.WorksheetMap.PanelTypeMapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.PanelTypeMapping.ParameterName))
                            {
                                sic.PanelType = wwcc.GetParameterValue(eic.WorksheetMap.PanelTypeMapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.PanelType))
                                {
                                    sic.PanelType = siConnectorFromExcel.PanelType;
                                }
                            }

                            //Voltage
                            if (eic.WorksheetMap.VoltageMapping != null && eic.WorksheetMap.VoltageMapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.VoltageMapping.ParameterName))
                            {
                                // Voltage is stored as the raw parameter text and is not parsed.
                                sic.Voltage = wwcc.GetParameterValue(eic.WorksheetMap.VoltageMapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.Voltage))
                                {
                                    sic.Voltage = siConnectorFromExcel.Voltage;
                                }
                            }

                            //Custom1
                            if (eic.WorksheetMap.Custom1Mapping != null && eic.WorksheetMap.Custom1Mapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.Custom1Mapping.ParameterName))
                            {
                                // Each of the nine custom fields has its own mapping. A mapping
                                // that is missing, has no target or has no parameter name leaves
                                // that field untouched.
                                sic.Custom1 = wwcc.GetParameterValue(eic.WorksheetMap.Custom1Mapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.Custom1))
                                {
                                    sic.Custom1 = siConnectorFromExcel.Custom1;
                                }
                            }

                            //Custom2
                            if (eic.WorksheetMap.Custom2Mapping != null && eic.WorksheetMap.Custom2Mapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.Custom2Mapping.ParameterName))
                            {
                                sic.Custom2 = wwcc.GetParameterValue(eic.WorksheetMap.Custom2Mapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.Custom2))
                                {
                                    sic.Custom2 = siConnectorFromExcel.Custom2;
                                }
                            }

                            //Custom3
                            if (eic.WorksheetMap.Custom3Mapping != null && eic.WorksheetMap.Custom3Mapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.Custom3Mapping.ParameterName))
                            {
                                sic.Custom3 = wwcc.GetParameterValue(eic.WorksheetMap.Custom3Mapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.Custom3))
                                {
                                    sic.Custom3 = siConnectorFromExcel.Custom3;
                                }
                            }

                            //Custom4
                            if (eic.WorksheetMap.Custom4Mapping != null && eic.WorksheetMap.Custom4Mapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.Custom4Mapping.ParameterName))
                            {
                                sic.Custom4 = wwcc.GetParameterValue(eic.WorksheetMap.Custom4Mapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.Custom4))
                                {
                                    sic.Custom4 = siConnectorFromExcel.Custom4;
                                }
                            }

                            //Custom5
                            if (eic.WorksheetMap.Custom5Mapping != null && eic.WorksheetMap.Custom5Mapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.Custom5Mapping.ParameterName))
                            {
                                sic.Custom5 = wwcc.GetParameterValue(eic.WorksheetMap.Custom5Mapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.Custom5))
                                {
                                    sic.Custom5 = siConnectorFromExcel.Custom5;
                                }
                            }

                            //Custom6
                            if (eic.WorksheetMap.Custom6Mapping != null && eic.WorksheetMap.Custom6Mapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.Custom6Mapping.ParameterName))
                            {
                                sic.Custom6 = wwcc.GetParameterValue(eic.WorksheetMap.Custom6Mapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.Custom6))
                                {
                                    sic.Custom6 = siConnectorFromExcel.Custom6;
                                }
                            }

                            //Custom7
                            if (eic.WorksheetMap.Custom7Mapping != null && eic.WorksheetMap.Custom7Mapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.Custom7Mapping.ParameterName))
                            {
                                sic.Custom7 = wwcc.GetParameterValue(eic.WorksheetMap.Custom7Mapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.Custom7))
                                {
                                    sic.Custom7 = siConnectorFromExcel.Custom7;
                                }
                            }

                            //Custom8
                            if (eic.WorksheetMap.Custom8Mapping != null && eic.WorksheetMap.Custom8Mapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.Custom8Mapping.ParameterName))
                            {
                                sic.Custom8 = wwcc.GetParameterValue(eic.WorksheetMap.Custom8Mapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.Custom8))
                                {
                                    sic.Custom8 = siConnectorFromExcel.Custom8;
                                }
                            }

                            //Custom9
                            if (eic.WorksheetMap.Custom9Mapping != null && eic.WorksheetMap.Custom9Mapping.HasTarget && !string.IsNullOrEmpty(eic.WorksheetMap.Custom9Mapping.ParameterName))
                            {
                                sic.Custom9 = wwcc.GetParameterValue(eic.WorksheetMap.Custom9Mapping.ParameterName);
                                if (siConnectorFromExcel != null && string.IsNullOrEmpty(sic.Custom9))
                                {
                                    sic.Custom9 = siConnectorFromExcel.Custom9;
                                }
                            }
                        }
                    }
                }
            }

            // These assignments run for both new and existing records. They refresh the geometry
            // totals and copy the bend and pull limits from the current Setup values.
            sic.TotalLength = systemGraph.TotalLength;
            sic.TotalBendAngle = systemGraph.TotalBendAngle;
            // The end names are replaced outright with the names found from geometry.
            // UpdateConnectorsForNodeOnModify, by contrast, fills only blank ends.
            sic.FromName = node1nameGeoFound;
            sic.ToName = node2nameGeoFound;
            sic.MaximumBendAngle = Setup.Instance.MaximumTotalBendAngleValue;
            sic.MaximumPullLength = Setup.Instance.MaximumPullLengthValue;

            // The Wire is built from the elements behind this record's UniqueIds. For an existing
            // record, wwcc is null, so the update below receives a null element.
            Wire sicWire = GetWireManager(sic, workSharingFailuresPreprocessor);
            sicWire.UpdateRevitSourceInformationConnector(sic, wwcc != null ? wwcc.Element : null); //Update feeder values from excel to revit

            connector.NotifyPropertiesChanged(); //Done LAST!
        }

        /// <summary>
        /// Gets the wire pull.
        /// </summary>
        /// <param name="sourceInformationConnector">The source information connector.</param>
        /// <param name="workSharingFailuresPreprocessor">The work sharing failures preprocessor.</param>
        /// <returns>Calrerel.Electrical.Revit.WirePull.Wire.</returns>
        private Wire GetWireManager(SourceInformationConnector sourceInformationConnector, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            // Each stored UniqueId is resolved in `_document`, keeping the stored order. Ids that
            // no longer resolve, or that resolve to invalid objects, are skipped, so the list may
            // be shorter than UniqueIds or empty.
            List<Element> alList = new List<Element>();
            foreach (String sUniqueId in sourceInformationConnector.UniqueIds)
            {
                Element element = _document.GetElement(sUniqueId);
                if (element != null && element.IsValidObject == true) //Note: Element can be null if a refresh has not occurred after changes occur.
                {
                    alList.Add(element);
                }
            }
            // A new Wire is created on every call and is not cached on the record.
            return new Wire(alList, workSharingFailuresPreprocessor);
        }

        #endregion
    }
}
