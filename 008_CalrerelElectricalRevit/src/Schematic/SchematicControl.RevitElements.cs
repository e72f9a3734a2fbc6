/*
 * Builds the schematic project's equipment from Revit elements and queues feeder schedule values
 * to be written back onto them. GetValidJunctionElementIdsFromRevitDocument sorts the elements of
 * the host document, and optionally its loaded links, into two per-document id lists: panels and
 * rooms, and junction boxes. Those two dictionaries are passed by ref to
 * AddRevitPanelsAndJunctionsToProject, which creates equipment nodes, and to
 * AddRevitConduitSystemsToProject, which walks conduit system graphs to create connectors.
 * GetDataToApplyFeederScheduleWorksheetMapParameterValue maps one worksheet column to a value and
 * hands changed values to an update manager instead of setting parameters directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.Model;
using Calrerel.Electrical.Revit.ParameterDefinitions;
using Calrerel.Electrical.Revit.Revit;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.Revit.Common;
using Calrerel.Revit.MepSystems.Model;

namespace Calrerel.Electrical.Revit.Schematic

{
    public partial class SchematicControl : INotifyPropertyChanged
    {
        #region Private Methods

        /// <summary>
        /// Resolves the value of one feeder schedule column for an equipment item and queues it on
        /// dataManager only when it is non-empty and differs from the element's current parameter
        /// value. It does nothing if any of sourceInformation, item, element or mapping is null, if
        /// the mapping is not enabled, or if it names no parameter. No transaction is opened here;
        /// the queued data is applied by whoever owns dataManager.
        /// </summary>
        private void GetDataToApplyFeederScheduleWorksheetMapParameterValue(Calrerel.MepSystems.Electrical.System.SourceInformationBase sourceInformation, Calrerel.MepSystems.Electrical.System.EquipmentBase item, Autodesk.Revit.DB.Element element,
            string field, Calrerel.MepSystems.FeederSchedule.Mapping mapping, Calrerel.Revit.Common.ElementParameterUpdateManager dataManager)
        {
            if (sourceInformation != null && item != null && element != null && mapping != null)
            {
                // Both conditions are needed: a mapping with SetParameterValue off, or with an
                // empty ParameterName, is skipped before any Revit lookup.
                if (mapping.SetParameterValue && !String.IsNullOrEmpty(mapping.ParameterName))
                {
                    // These four casts yield null on a type mismatch, and every case below checks
                    // a source/destination pair. A connector source paired with a node item, or
                    // the reverse, leaves newValue empty.
                    var sourceConduitInformation = sourceInformation as SourceInformationConnector;
                    var sourceNodeInformation = sourceInformation as SourceInformationNode;
                    var destEquipmentConduit = item as EquipmentConnector;
                    var destEquipmentNode = item as EquipmentNode;

                    // An empty newValue is never queued (see the check before AddUpdateData), so a
                    // column that does not apply to this item never clears an existing parameter
                    // value.
                    string newValue = "";
                    // The column key is matched exactly and is case-sensitive; an unrecognised key
                    // reaches the default branch and returns before the parameter is looked up.
                    switch (field)
                    {
                        // Run and routing columns apply only when both the item and its source are
                        // connectors.
                        case "RunIDColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.RunID;
                                }
                            }
                            break;
                        case "EquipmentOriginColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.FromName;
                                }
                            }
                            break;
                        case "OriginLocationColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.FromLocation;
                                }
                            }
                            break;
                        case "EquipmentDestinationColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.ToName;
                                }
                            }
                            break;
                        case "DestinationLocationColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.ToLocation;
                                }
                            }
                            break;
                        // This column and the next three apply to either kind. The node pair is
                        // tested first and the connector pair is the fallback, so an item that is
                        // a node takes its value from node source information.
                        case "EquipmentSizeColumn":
                            {
                                if (destEquipmentNode != null && sourceNodeInformation != null)
                                {
                                    newValue = sourceNodeInformation.EquipmentSizeLabel;
                                }
                                else if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.EquipmentSizeLabel;
                                }
                            }
                            break;
                        case "PanelTypeColumn":
                            {
                                if (destEquipmentNode != null && sourceNodeInformation != null)
                                {
                                    newValue = sourceNodeInformation.PanelType;
                                }
                                else if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.PanelType;
                                }
                            }
                            break;
                        case "VoltageColumn":
                            {
                                if (destEquipmentNode != null && sourceNodeInformation != null)
                                {
                                    newValue = sourceNodeInformation.Voltage;
                                }
                                else if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.Voltage;
                                }
                            }
                            break;
                        case "PanelAicRatingColumn":
                            {
                                if (destEquipmentNode != null && sourceNodeInformation != null)
                                {
                                    newValue = sourceNodeInformation.PanelAicRating;
                                }
                                else if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.PanelAicRating;
                                }
                            }
                            break;
                        case "PanelFeedLocationColumn":
                            {
                                if (destEquipmentNode != null && sourceNodeInformation != null)
                                {
                                    newValue = sourceNodeInformation.PanelFeedLocation;
                                }
                                else if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.PanelFeedLocation;
                                }
                            }
                            break;
                        // From here to the end of the switch, every column is connector-only and
                        // copies one property of the connector source unchanged.
                        case "FeederTagColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.FeederTag;
                                }
                            }
                            break;
                        case "FeederSetsColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    // A numeric count is turned into text, so a value of 0 becomes
                                    // "0", which is non-empty and can still be queued.
                                    newValue = sourceConduitInformation.FeederSets.ToString();
                                }
                            }
                            break;
                        case "CarrierSizeColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    // "F3" formats with exactly three decimals in the current
                                    // culture. For example, 0.75 becomes "0.750" and 2 becomes
                                    // "2.000". The comparison with the current parameter value
                                    // therefore sees "2.000" rather than "2".
                                    newValue = sourceConduitInformation.CarrierSize.ToString("F3");
                                }
                            }
                            break;
                        case "CarrierTypeColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.CarrierTypeString;
                                }
                            }
                            break;
                        case "WireDatabaseColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.WireDatabaseLabel;
                                }
                            }
                            break;
                        case "WireQuantityColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    // Like the other quantity columns, a zero quantity produces
                                    // the text "0", not an empty string.
                                    newValue = sourceConduitInformation.WireQuantity.ToString();
                                }
                            }
                            break;
                        case "WireSizeColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.WireSizeLabel;
                                }
                            }
                            break;
                        case "WireTypeColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.WireType;
                                }
                            }
                            break;
                        case "WireInsulationColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.WireInsulation;
                                }
                            }
                            break;
                        // The phase, neutral and ground groups each repeat the same four fields:
                        // quantity as text, then size label, type and insulation copied as stored.
                        case "PhaseWireQuantityColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.PhaseWireQuantity.ToString();
                                }
                            }
                            break;
                        case "PhaseWireSizeColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.PhaseWireSizeLabel;
                                }
                            }
                            break;
                        case "PhaseWireTypeColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.PhaseWireType;
                                }
                            }
                            break;
                        case "PhaseWireInsulationColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.PhaseWireInsulation;
                                }
                            }
                            break;
                        case "NeutralWireQuantityColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.NeutralWireQuantity.ToString();
                                }
                            }
                            break;
                        case "NeutralWireSizeColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.NeutralWireSizeLabel;
                                }
                            }
                            break;
                        case "NeutralWireTypeColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.NeutralWireType;
                                }
                            }
                            break;
                        case "NeutralWireInsulationColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.NeutralWireInsulation;
                                }
                            }
                            break;
                        case "GroundQuantityColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.GroundQuantity.ToString();
                                }
                            }
                            break;
                        case "GroundSizeColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.GroundSizeLabel;
                                }
                            }
                            break;
                        case "GroundTypeColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.GroundType;
                                }
                            }
                            break;
                        case "GroundInsulationColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.GroundInsulation;
                                }
                            }
                            break;
                        case "InstallationTypeColumn":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.InstallationType;
                                }
                            }
                            break;
                        // Custom1 through Custom9 pass the connector source's free-form custom
                        // fields straight through; an empty custom field is not queued.
                        case "Custom1":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.Custom1;
                                }
                            }
                            break;
                        case "Custom2":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.Custom2;
                                }
                            }
                            break;
                        case "Custom3":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.Custom3;
                                }
                            }
                            break;
                        case "Custom4":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.Custom4;
                                }
                            }
                            break;
                        case "Custom5":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.Custom5;
                                }
                            }
                            break;
                        case "Custom6":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.Custom6;
                                }
                            }
                            break;
                        case "Custom7":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.Custom7;
                                }
                            }
                            break;
                        case "Custom8":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.Custom8;
                                }
                            }
                            break;
                        case "Custom9":
                            {
                                if (destEquipmentConduit != null && sourceConduitInformation != null)
                                {
                                    newValue = sourceConduitInformation.Custom9;
                                }
                            }
                            break;
                        // Unknown column keys end the method here, so no parameter lookup or
                        // update happens for them.
                        default:
                            return;
                    }

                    // The parameter is looked up by the mapped name on the element itself, so a
                    // value held only on the element's type is not reached by this lookup.
                    Parameter parameter = Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, mapping.ParameterName);
                    var value = Calrerel.Revit.Common.ParameterHelper.GetParameterValue(parameter);
                    // Read-only parameters are skipped without an error, and a missing parameter
                    // (null) is skipped the same way.
                    if (parameter != null && !parameter.IsReadOnly)
                    {
                        // The current value is read again and compared with newValue, so repeated
                        // runs do not queue updates for values that already compare equal.
                        if (!string.IsNullOrEmpty(newValue) && Calrerel.Revit.Common.ParameterHelper.GetParameterValue(parameter) != newValue)
                        {
                            // The element, parameter and text are queued; the write happens later
                            // when the manager applies its batch.
                            dataManager.AddUpdateData(element, parameter, newValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of Ids for pull point elements based on the predefined pull point parameter has the boolean value of yes
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static List<ElementId> GetPullPointElementIds(Autodesk.Revit.DB.Document document)
        {
            // The result holds ids of conduit fittings flagged as pull points by a Yes/No
            // parameter on their type or on the instance. It is empty when nothing is flagged.
            List<ElementId> output = new List<ElementId>();
            FilteredElementCollector collector = new FilteredElementCollector(document);
            // Only family instances in the conduit fitting category are candidates; pull points in
            // other categories are not found here.
            ICollection<Element> elements = collector.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting).ToElements();
            foreach (var element in elements)
            {
                // This flag records whether the type already qualified the element, so the
                // instance check below cannot add the same id a second time.
                bool bFoundConduitPullPointLocationParameter = false;

                // The type is checked first. An element with no type (InvalidElementId), or whose
                // type cannot be fetched, falls through to the instance check.
                ElementId elementType = element.GetTypeId();
                if (elementType != ElementId.InvalidElementId)
                {

                    Element e = document.GetElement(elementType);
                    if (e != null)
                    {
                        if (Calrerel.Revit.Common.ParameterHelper.LookupParameter(e, WirePullDefinition.IsPullPointParameterName) is Parameter parameter)
                        {
                            // The parameter must be a Yes/No parameter; one with the same name but
                            // another data type is ignored.
                            if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                            {
                                // A parameter without a value counts as not a pull point rather
                                // than as no.
                                if (parameter.HasValue)
                                {
                                    // Yes/No parameters store 1 for yes and 0 for no, so only 1
                                    // qualifies.
                                    if (parameter.AsInteger() == 1)
                                    {
                                        output.Add(element.Id);
                                        bFoundConduitPullPointLocationParameter = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // The instance parameter is consulted only when the type did not qualify. An
                // instance set to yes therefore counts even if its type says no, but an instance
                // set to no cannot override a type set to yes.
                if (!bFoundConduitPullPointLocationParameter)
                {
                    if (Calrerel.Revit.Common.ParameterHelper.LookupParameter(element, WirePullDefinition.IsPullPointParameterName) is Parameter parameter)
                    {
                        if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                        {
                            if (parameter.HasValue)
                            {
                                if (parameter.AsInteger() == 1)
                                {
                                    output.Add(element.Id);
                                }
                            }
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Builds, per document, the ids of panels and rooms and the ids of junction boxes. Both
        /// ref arguments are replaced with new dictionaries, so anything the caller passed in is
        /// discarded. Keys are Document objects, and ids are only meaningful within their own key's
        /// document.
        /// </summary>
        internal static void GetValidJunctionElementIdsFromRevitDocument(Document doc, ref Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> validPanelAndRoomElementIds, ref Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> validJunctionBoxElementIds)
        {
            validPanelAndRoomElementIds = new Dictionary<Document, List<ElementId>>();
            validJunctionBoxElementIds = new Dictionary<Document, List<ElementId>>();

            List<Document> documents = new List<Document>();
            // The host document is always processed, and it is processed first.
            documents.Add(doc);

            // Linked models are scanned only when this setting is on; otherwise both dictionaries
            // contain just the host document.
            if (Setup.Instance.AnalyzeLinkedModelsForSchematic)
            {
                #region Linked document names
                FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc);

                foreach (var linkInstance in filteredElementCollector.OfCategory(BuiltInCategory.OST_RvtLinks).ToElements())
                {
                    if (linkInstance is RevitLinkInstance revitLink)
                    {
                        // GetLinkDocument returns null for a link that is not loaded, so unloaded
                        // links are skipped rather than failing.
                        var linkedDoc = revitLink.GetLinkDocument();
                        if (linkedDoc != null)
                        {
                            documents.Add(linkedDoc);
                        }
                    }
                }
                #endregion
            }

            foreach (Autodesk.Revit.DB.Document d in documents)
            {
                // Each document gets fresh lists, so every document key is present even when it
                // contributes no elements.
                validPanelAndRoomElementIds[d] = new List<ElementId>();
                validJunctionBoxElementIds[d] = new List<ElementId>();

                #region Panels and Rooms
                {
                    bool bUseElectricalEquipmentCategory;
                    // The out flag reports whether the active categories use the electrical
                    // equipment category. It decides below whether electrical fixtures are
                    // collected as panel candidates.
                    Autodesk.Revit.DB.ElementMulticategoryFilter filter = new ElementMulticategoryFilter(Setup.Instance.GetActiveEquipmentCategories(out bUseElectricalEquipmentCategory));
                    ICollection<ElementId> equipmentElements = new FilteredElementCollector(d).WherePasses(filter).ToElementIds(); //NOTE:  WherePasses(filter).WhereElementIsNotElementType() eliminates ALL nested elements
                    ICollection<ElementId> panelElements = null;
                    // With the electrical equipment category in use, no fixtures are added.
                    // Otherwise electrical fixture family instances are collected as extra
                    // candidates.
                    if (bUseElectricalEquipmentCategory)
                    {
                        panelElements = new List<ElementId>();
                    }
                    else
                    {
                        panelElements = new FilteredElementCollector(d).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ElectricalFixtures).ToElementIds();
                    }
                    // Rooms go through the same name test as equipment, so a room whose name reads
                    // as a junction box name lands in the junction box list.
                    ICollection<ElementId> roomElements = new FilteredElementCollector(d).OfClass(typeof(SpatialElement)).OfCategory(BuiltInCategory.OST_Rooms).ToElementIds();

                    // Equipment, then fixtures, then rooms are classified by name. Elements
                    // without a usable name are dropped from both lists. After this loop, the
                    // pull-point fittings from GetPullPointElementIds are appended to the
                    // document's junction box list.
                    foreach (var equipmentElement in equipmentElements.Concat(panelElements).Concat(roomElements))
                    {
                        Element el = d.GetElement(equipmentElement);
                        if (el != null)
                        {
                            // The name decides the element's role: an empty or null name excludes
                            // it entirely.
                            var elementName = GetPanelOrJunctionBoxName(el);
                            if (!string.IsNullOrEmpty(elementName))
                            {
                                // Names recognised as junction box names go to the junction box
                                // list; any other non-empty name makes the element a panel or
                                // room.
                                var isJunctionBox = Calrerel.MepSystems.Electrical.System.Project.IsJBoxName(elementName);
                                if (isJunctionBox)
                                {
                                    //collect all junction box elementids to check against later
                                    validJunctionBoxElementIds[d].Add(equipmentElement);
                                }
                                else
                                {
                                    //collect all panel and room elementids to check against later
                                    validPanelAndRoomElementIds[d].Add(equipmentElement);
                                }

                            }
                        }
                    }


                }
                #endregion

                #region Junction Boxes
                {
                    //Get junction boxes based on the predefined parameter set to yes.
                    validJunctionBoxElementIds[d].AddRange(GetPullPointElementIds(d));
                }
                #endregion
            }

        }

        /// <summary>
        /// Creates or updates an equipment node for every collected id. All panels and rooms are
        /// processed before any junction box. Each element's source document index is looked up
        /// from its own document's path, so elements from linked models get their link's index.
        /// </summary>
        private void AddRevitPanelsAndJunctionsToProject(ref Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> validPanelAndRoomElementIds, ref Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> validJunctionBoxElementIds, int iSourceDocumentIndex)
        {
            foreach (var KeyValue in validPanelAndRoomElementIds)
            {
                foreach (var valueId in KeyValue.Value)
                {
                    // The id is resolved in the dictionary key's document, because the same id
                    // value can refer to different elements in host and linked documents.
                    Element valueElement = KeyValue.Key.GetElement(valueId);
                    if (valueElement != null)
                    {
                        // The index is found by matching the element's document path name against
                        // the project's source documents.
                        var i = Project.SourceDocumentIndexOf(valueElement.Document.PathName);
                        // Both dictionaries are passed by ref, so the node update works against
                        // the same shared collections for every element.
                        UpdateEquipmentNodeFromRevitElement(valueElement, i, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, false, null);
                    }
                }
            }

            // Junction boxes are handled in a second pass, in the same way as panels and rooms.
            foreach (var KeyValue in validJunctionBoxElementIds)
            {
                foreach (var valueId in KeyValue.Value)
                {
                    Element valueElement = KeyValue.Key.GetElement(valueId);
                    if (valueElement != null)
                    {
                        var i = Project.SourceDocumentIndexOf(valueElement.Document.PathName);
                        UpdateEquipmentNodeFromRevitElement(valueElement, i, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, false, null);
                    }
                }
            }
        }

        /// <summary>
        /// Builds connectors from the conduit system graphs of _document. The first pass handles
        /// one graph at a time. When automatic node detection is on, a second pass handles
        /// connections from the first pass whose Added flag is false. Progress is reported by
        /// extending the dialog's maximum before each pass and incrementing once per item.
        /// </summary>
        private void AddRevitConduitSystemsToProject(Calrerel.MepSystems.FeederSchedule.ExcelImportConfiguration configuration, int iSourceDocumentIndex, ref Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> validPanelAndRoomElementIds,
            ref Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> validJunctionBoxElementIds, Calrerel.Common.UI.ProgressDialog progressDialog, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            // Graphs are gathered from _document only, not from the linked documents. The
            // connectable factory receives the junction box ids, so graph building can see which
            // elements count as junction boxes.
            var systemGraphs = SystemGraphHelper.GetSystemGraphs(_document, Calrerel.Electrical.Revit.Settings.LogManager.Logger, new Calrerel.Revit.MepSystems.Model.SystemGraphConfiguration(null, null, null, null, new WireWorksConduitConnectableFactory(ConduitHelper.Instance, validJunctionBoxElementIds, Setup.Instance.CategoryFlexPipe)), null, null, null, null, null);
            // equipmentNodeNames and connections are shared by ref across every call below, so
            // names and connections recorded for one graph are visible when later graphs are
            // processed.
            List<string> equipmentNodeNames = new List<string>();
            if (progressDialog != null)
            {
                // The maximum is raised by the number of graphs rather than set, so earlier steps'
                // progress is kept.
                progressDialog.SetMaximum(progressDialog.Maximum() + systemGraphs.Count);
            }

            List<Connection> connections = new List<Connection>();

            foreach (var sg in systemGraphs)
            {
                // Each graph is processed starting from the element of its first connectable,
                // looked up by unique id in _document.
                var elm = _document.GetElement(sg.GetFirstConnectableUniqueId());
                UpdateEquipmentConnectorFromRevitSystemGraph(elm, configuration, sg, iSourceDocumentIndex, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, workSharingFailuresPreprocessor, ref connections, false, ref equipmentNodeNames);
                if (progressDialog != null)
                {
                    progressDialog.Increment();
                }
            }

            // The second pass runs only with automatic schematic node detection enabled; otherwise
            // connections left unadded in the first pass stay unadded.
            if (Setup.Instance.AutomaticSchematicNodeDetection)
            {
                // The query is deferred, so Count() below and the foreach each evaluate the Added
                // flags at the moment they run, not at this line.
                var unaddedConnections = connections.Where(x => !x.Added);

                if (progressDialog != null)
                {
                    // The progress range grows by the number of connections not yet added when
                    // this count is taken.
                    progressDialog.SetMaximum(progressDialog.Maximum() + unaddedConnections.Count());
                }
                foreach (var connection in unaddedConnections)
                {
                    // Each pending connection is processed from its own recorded element and
                    // system graph, not from a graph's first connectable.
                    UpdateEquipmentConnectorFromRevitSystemGraph(connection.Element, configuration, connection.SystemGraph, iSourceDocumentIndex, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, workSharingFailuresPreprocessor, ref connections, false, ref equipmentNodeNames);
                    if (progressDialog != null)
                    {
                        progressDialog.Increment();
                    }
                }
            }
        }

        #endregion

    }
}
