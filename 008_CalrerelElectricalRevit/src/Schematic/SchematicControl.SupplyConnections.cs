/*
 * Compares a Revit element's parameter values with spreadsheet-sourced connector data, links
 * equipment nodes through their Revit "Supply From" parameter, and walks junction-box connections
 * to find the equipment behind them. CheckForWarningsConnector runs one check per mapped field and
 * sends every mismatch text through AddWarningToListWithoutDuplicates, so the connector's
 * ReconcileWarnings list holds each message once. UpdateSupplyConnectionsFromRevit goes over every
 * node in the control's _project, resolves one Revit element per node from _document, and hands it
 * to UpdateSupplyConnectionsFromRevitForEquipmentNode, which creates or reuses the node's first
 * in-connector and registers it with the origin node. GetConnectedNodesList starts a depth-first
 * search with a fresh visited list, and RecursiveSearchForNodeConnections passes through junction
 * boxes until it reaches other equipment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Electrical.Revit.Model;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Logging;
using Calrerel.Revit.Common;
using Calrerel.Revit.MepSystems.Filters;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace Calrerel.Electrical.Revit.Schematic {

    public partial class SchematicControl : INotifyPropertyChanged {

        private static readonly Guid _ElectricalSystemProjectSchemaGuid = new Guid("93AEEE0D-D1D2-4D49-89E8-5FCBC94BDA24");

        private static string _ElectricalSystemProjectSchemaJSONField = "JSON";

        private static Schema _ElectricalSystemProjectSchema = null;

        private static bool bInRecursiveUpdateCall = false;

        /// <summary>
        /// Adds a warning for each field whose Revit value differs from the spreadsheet value, one
        /// field at a time in a fixed order. If any argument is null, nothing is checked and the
        /// existing warnings stay as they are. Most fields are checked only when
        /// ParameterHelper.LookupParameterValue reports success for the mapped parameter name, so
        /// an unmapped or missing parameter adds no warning.
        /// </summary>
        private void CheckForWarningsConnector(Element element, EquipmentConnector connector, SourceInformationConnector siExcelConnector, SourceInformationConnector siRevitConnector, WorksheetMap worksheetMap) {
            if (element == null || connector == null || siExcelConnector == null || siRevitConnector == null || worksheetMap == null) {
                //Make sure all are not null before attempting to check
                return;
            }
            // One variable receives the out value of every lookup below and is overwritten by each
            // call, so a value is only meaningful right after its own lookup succeeds.
            string sParamValue = "";
            if (ParameterHelper.LookupParameterValue(element, worksheetMap.RunIDMapping.ParameterName, out sParamValue)) {
                // Run ID is matched by membership in the connector's RunIDs collection rather than
                // against the single Excel RunID. A Revit value equal to any listed ID passes,
                // even though the message shows only the Excel RunID.
                if (!connector.RunIDs.Contains(sParamValue)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Run ID does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.RunID}'");
                }


            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.EquipmentOriginMapping.ParameterName, out sParamValue)) {
                // This comparison and the others like it are delegated to StringsAreEqual; the
                // message keeps both raw values so the user can see exactly what differed.
                if (!StringsAreEqual(sParamValue, siExcelConnector.FromName)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Equipment Origin does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.FromName}'");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.OriginLocationMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.FromLocation)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Origin Location does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.FromLocation}'");
                }

            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.EquipmentDestinationMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.ToName)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Equipment Destination does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.ToName}'");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.DestinationLocationMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.ToLocation)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Destination Location does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.ToLocation}'");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.EquipmentSizeMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.EquipmentSizeLabel)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Equipment Size does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.EquipmentSizeLabel}'");
                }

            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.PanelTypeMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.PanelType)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Panel Type does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.PanelType}'");
                }

            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.VoltageMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.Voltage)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Voltage does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.Voltage}'");
                }

            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.PanelAicRatingMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.PanelAicRating)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Panel AIC Rating does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.PanelAicRating}'");
                }

            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.PanelFeedLocationMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.PanelFeedLocation)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Panel Feed Location does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.PanelFeedLocation}'");
                }

            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.FeederTagMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.FeederTag)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Feeder Tag does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.FeederTag}'");
                }

            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.FeederSetsMapping.ParameterName, out sParamValue)) {
                // FeederSets is turned into its default string form before the comparison, so a
                // value of 2 is compared as the text "2" against the Revit parameter text.
                if (!StringsAreEqual(sParamValue, siExcelConnector.FeederSets.ToString())) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Feeder Sets does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.FeederSets.ToString()}'");
                }

            }

            // Unlike the checks around it, this one needs no mapped parameter: it compares the
            // carrier type recorded on the Revit source information directly with the Excel one,
            // so it runs on every call.
            if (siRevitConnector.CarrierType != siExcelConnector.CarrierType) {
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Carrier Type does not match:  Revit='{siRevitConnector.CarrierType.ToString()}' Excel='{siExcelConnector.CarrierType.ToString()}'");
            }

            // Carrier Size is checked along one of two paths. The flag records whether the
            // geometry-based path below ran, so the parameter-based fallback runs only when it did
            // not.
            var conduitFilter = new ConduitFilter(true, true, Setup.Instance.CategoryFlexPipe);
            var bIsDataPanelOrBomTablesOrFeederSchedule = false;
            // When the size mapping has a target and the filter accepts the element, the size
            // comes from the conduit's nominal diameter. Both sides are formatted with three
            // decimals before comparing, so 0.75 and 0.7500004 both become "0.750" and count as
            // equal.
            if (worksheetMap.CarrierSizeMapping.HasTarget && conduitFilter.AllowElement(element)) {
                var conduit = new WireWorksConduitConnectable(element);
                var rvtValue = conduit.NominalDiameter;
                var excelValue = siExcelConnector.CarrierSize;
                if (rvtValue.ToString("F3") != excelValue.ToString("F3")) { //Roundup to 3 decimals
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Carrier Size does not match:  Revit='{rvtValue:F3}' Excel='{excelValue:F3}'");
                }

                bIsDataPanelOrBomTablesOrFeederSchedule = true;
            }
            // Fallback: the mapped parameter text is parsed as a number and multiplied by 12,
            // converting Revit's internal feet to inches, then formatted to three decimals. For
            // example "0.0625" becomes 0.75 and then "0.750". Text that does not parse leaves the
            // value at 0, giving "0.000".
            if (!bIsDataPanelOrBomTablesOrFeederSchedule) {
                if (ParameterHelper.LookupParameterValue(element, worksheetMap.CarrierSizeMapping.ParameterName, out sParamValue)) {
                    var dStrperseValue = 0.0;
                    double.TryParse(sParamValue, out dStrperseValue);
                    dStrperseValue *= 12.0; //Inch
                    sParamValue = dStrperseValue.ToString("F3");
                    if (sParamValue != siExcelConnector.CarrierSize.ToString("F3")) {
                        AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Carrier Size does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.CarrierSize:F3}'");
                    }
                }
            }
            // This second Carrier Type check compares the mapped parameter against
            // CarrierTypeString. Its message can read the same as the earlier enum-based warning
            // but show different values, so both can appear in the list.
            if (ParameterHelper.LookupParameterValue(element, worksheetMap.CarrierTypeMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.CarrierTypeString)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Carrier Type does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.CarrierTypeString}'");
                }
            }

            // Each wire and ground field below has two checks, both made only when the mapped
            // parameter is found. The first compares the parameter with the Excel value. The
            // second compares the Revit source information with Excel, but only when that source
            // lists at least one wire. The second message starts with the parameter name, so it
            // never merges with the first in the duplicate check.
            if (ParameterHelper.LookupParameterValue(element, worksheetMap.WireDatabaseMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.WireDatabaseLabel)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Wire Database does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.WireDatabaseLabel}'");
                }
                if (siRevitConnector != null && siRevitConnector.Wires.Count > 0 && siRevitConnector.WireDatabaseLabel != siExcelConnector.WireDatabaseLabel) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.WireDatabaseMapping.ParameterName} - Wire Database does not match: Revit='{siRevitConnector.WireDatabaseLabel}' Excel='{siExcelConnector.WireDatabaseLabel}'");
                }
            }

            // Wire quantity is compared as text, so an Excel quantity of 3 passes only when the
            // parameter reads exactly "3" by StringsAreEqual's rules. The second check compares
            // the two numbers directly.
            if (ParameterHelper.LookupParameterValue(element, worksheetMap.WireQuantityMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.WireQuantity.ToString())) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Wire Quantity does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.WireQuantity.ToString()}'");
                }
                if (siRevitConnector != null && siRevitConnector.Wires.Count > 0 && siRevitConnector.WireQuantity != siExcelConnector.WireQuantity) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.WireQuantityMapping.ParameterName} - Wire Quantity does not match:  Revit={siRevitConnector.WireQuantity} Excel={siExcelConnector.WireQuantity}");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.WireSizeMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.WireSizeLabel)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Wire Size does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.WireSizeLabel}'");
                }
                if (siRevitConnector != null && siRevitConnector.Wires.Count > 0 && siRevitConnector.WireSizeLabel != siExcelConnector.WireSizeLabel) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.WireSizeMapping.ParameterName} - Wire Size does not match:  Revit={siRevitConnector.WireSizeLabel} Excel={siExcelConnector.WireSizeLabel}");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.WireTypeMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.WireType)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Wire Type does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.WireType}'");
                }
                if (siRevitConnector != null && siRevitConnector.Wires.Count > 0 && siRevitConnector.WireType != siExcelConnector.WireType) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.WireTypeMapping.ParameterName} - Wire Type does not match:  Revit={siRevitConnector.WireType} Excel={siExcelConnector.WireType}");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.WireInsulationMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.WireInsulation)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Wire Insulation does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.WireInsulation}'");
                }
                if (siRevitConnector != null && siRevitConnector.Wires.Count > 0 && siRevitConnector.WireInsulation != siExcelConnector.WireInsulation) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.WireInsulationMapping.ParameterName} - Wire Insulation does not match:  Revit={siRevitConnector.WireInsulation} Excel={siExcelConnector.WireInsulation}");
                }
            }

            // The ground checks use the same pattern as the wire checks: parameter text against
            // Excel, then the Revit source information against Excel when it has wires.
            if (ParameterHelper.LookupParameterValue(element, worksheetMap.GroundQuantityMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.GroundQuantity.ToString())) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Ground Quantity does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.GroundQuantity.ToString()}'");
                }
                if (siRevitConnector != null && siRevitConnector.Wires.Count > 0 && siRevitConnector.GroundQuantity != siExcelConnector.GroundQuantity) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.GroundQuantityMapping.ParameterName} - Ground Quantity does not match:  Revit={siRevitConnector.GroundQuantity} Excel={siExcelConnector.GroundQuantity}");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.GroundSizeMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.GroundSizeLabel)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Ground Size does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.GroundSizeLabel}'");
                }
                if (siRevitConnector != null && siRevitConnector.Wires.Count > 0 && siRevitConnector.GroundSizeLabel != siExcelConnector.GroundSizeLabel) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.GroundSizeMapping.ParameterName} - Ground Size does not match:  Revit={siRevitConnector.GroundSizeLabel} Excel={siExcelConnector.GroundSizeLabel}");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.GroundTypeMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.GroundType)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Ground Type does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.GroundType}'");
                }
                if (siRevitConnector != null && siRevitConnector.Wires.Count > 0 && siRevitConnector.GroundType != siExcelConnector.GroundType) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.GroundTypeMapping.ParameterName} - Ground Type does not match:  Revit={siRevitConnector.GroundType} Excel={siExcelConnector.GroundType}");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.GroundInsulationMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.GroundInsulation)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Ground Insulation does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.GroundInsulation}'");
                }
                if (siRevitConnector != null && siRevitConnector.Wires.Count > 0 && siRevitConnector.GroundInsulation != siExcelConnector.GroundInsulation) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.GroundInsulationMapping.ParameterName} - Ground Insulation does not match:  Revit='{siRevitConnector.GroundInsulation}' Excel='{siExcelConnector.GroundInsulation}'");
                }
            }

            // Installation type has only the parameter comparison; no source-information check
            // follows.
            if (ParameterHelper.LookupParameterValue(element, worksheetMap.InstallationTypeMapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.InstallationType)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Installation Type does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.InstallationType}'");
                }
            }

            // Custom fields 1 to 9 are each compared with the parameter named by their own
            // mapping, so any field whose mapping names no existing parameter is skipped.
            if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom1Mapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.Custom1)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 1 does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.Custom1}'");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom2Mapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.Custom2)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 2 does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.Custom2}'");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom3Mapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.Custom3)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 3 does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.Custom3}'");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom4Mapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.Custom4)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 4 does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.Custom4}'");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom5Mapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.Custom5)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 5 does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.Custom5}'");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom6Mapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.Custom6)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 6 does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.Custom6}'");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom7Mapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.Custom7)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 7 does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.Custom7}'");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom8Mapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.Custom8)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 8 does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.Custom8}'");
                }
            }

            if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom9Mapping.ParameterName, out sParamValue)) {
                if (!StringsAreEqual(sParamValue, siExcelConnector.Custom9)) {
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 9 does not match:  Revit='{sParamValue}' Excel='{siExcelConnector.Custom9}'");
                }
            }

        }

        /// <summary>
        /// Linear Contains check on the observable collection. Repeated reconcile passes over the
        /// same connector add nothing new, and only a first occurrence raises a collection change.
        /// </summary>
        private void AddWarningToListWithoutDuplicates(ObservableCollection<string> list, string value) {
            if (!list.Contains(value)) {
                list.Add(value);
            }
        }

        /// <summary>
        /// Returns without doing anything when either the project or the document is missing. The
        /// two dictionaries are passed by reference unchanged to the per-node method for each node.
        /// </summary>
        private void UpdateSupplyConnectionsFromRevit(int iSourceDocumentIndex, ref Dictionary<Document, List<ElementId>> validPanelAndRoomElementIds, ref Dictionary<Document, List<ElementId>> validJunctionBoxElementIds) {
            if (_project == null || _document == null) { return; }

            // Goes over every equipment node, including nodes with no Revit source information;
            // those have nothing to resolve and are left alone.
            foreach (EquipmentNode node in _project.AllEquipmentNodes.Values) {
                //In order to be more efficient, we will try to find the first element that has unique Id(s) and has 
                //look it up in Revit and see if we can find the "Supply From" paramter.  If so, we will try to connect 
                //the nodes in the project.  After we find this information for the first element, we will stop and 
                //move to the next equipment node.
                foreach (SourceInformationBase si in node.RevitSourceInformation.Where(x => x.UniqueIds.Any())) {
                    // A failure is logged and the loop moves on to the node's next source
                    // information. A node is updated at most once, because the break follows the
                    // first successful call.
                    try {
                        // Only the first unique ID of each source information is tried. GetElement
                        // returns null when that ID is not in this document, and the loop then
                        // tries the next source information.
                        Element element = _document.GetElement(si.UniqueIds[0]);
                        if (element != null) {
                            UpdateSupplyConnectionsFromRevitForEquipmentNode(iSourceDocumentIndex, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, element, node);
                            break;
                        }
                    } catch (Exception ex) {
                        LogManager.Logger.Error(ex, "There was a problem connecting nodes based on Supply From values in Revit.");
                    }
                }
            }
        }

        /// <summary>
        /// Reads the element's "Supply From" text and treats it as the name of the node that feeds
        /// this one. It then makes sure the node's first in-connector points to that origin and is
        /// listed among the origin's out-connectors.
        /// </summary>
        private void UpdateSupplyConnectionsFromRevitForEquipmentNode(int iSourceDocumentIndex, ref Dictionary<Document, List<ElementId>> validPanelAndRoomElementIds, ref Dictionary<Document, List<ElementId>> validJunctionBoxElementIds, Element element, EquipmentNode node) {
            if (element == null || node == null) {
                return;
            }

            // The parameter is looked up by this literal name, so an element without a parameter
            // of that name leaves the node unchanged.
            Parameter paramSupplyFrom = ParameterHelper.LookupParameter(element, "Supply From");

            // A missing, valueless or empty parameter changes nothing, and any connectors the node
            // already has are kept as they are.
            if (paramSupplyFrom != null && paramSupplyFrom.HasValue && !string.IsNullOrEmpty(paramSupplyFrom.AsString())) {
                //We have a match
                var sSupplyFrom = paramSupplyFrom.AsString();
                EquipmentNode nodeOrigin = null;
                // The Supply From text is used as a key into the node dictionary. When no node has
                // that name, the origin stays null, and the in-connector is still created or
                // updated with a null Origin.
                if (_project.AllEquipmentNodes.ContainsKey(sSupplyFrom)) {
                    nodeOrigin = _project.AllEquipmentNodes[sSupplyFrom];
                }

                // With no in-connectors, a single new connector is built with a GUID name, so its
                // name cannot clash with existing ones. It is registered in the project's
                // connector dictionary under that name and tagged as coming from the schematic
                // editor with the given document index. With in-connectors present, only the first
                // one's Origin is reassigned and the others are left alone.
                if (node.InConnectors == null || node.InConnectors.Count == 0) {
                    node.InConnectors = new List<EquipmentConnector>();
                    node.InConnectors.Add(new EquipmentConnector(_project) { Name = System.Guid.NewGuid().ToString(), Origin = nodeOrigin, Destination = node });

                    // The cast to EquipmentBase reads the Name that was just assigned; that name
                    // is the key the connector dictionary uses.
                    _project.AllEquipmentConnectors[((EquipmentBase)node.InConnectors[0]).Name] = node.InConnectors[0];

                    //add source information to connector
                    SourceInformationConnector siConnector = new SourceInformationConnector(node.InConnectors[0]) { SourceType = SourceType.SchematicEditor, SourceDocumentIndex = iSourceDocumentIndex };
                    node.InConnectors[0].SourceInformation.Add(siConnector);
                } else {
                    node.InConnectors[0].Origin = nodeOrigin;
                }


                //Add the new EquipmentConnector to the Origin Node's Out Connector list if it does not exist
                if (nodeOrigin != null) {
                    // Searches for any in-connector of this node among the origin's
                    // out-connectors, matching by Name. For example, if the origin has
                    // out-connectors A and B and the node has in-connector B, a match is found and
                    // nothing is added.
                    bool bFound = false;
                    int index = -1;
                    // The break leaves only the inner loop, so the outer loop keeps scanning;
                    // bFound stays true once set, so the extra passes do not change the result.
                    foreach (var connector in nodeOrigin.OutConnectors) {
                        foreach (var inMEPConnector in node.InConnectors) {
                            if (connector.Name == inMEPConnector.Name) {
                                bFound = true;
                                index = node.InConnectors.IndexOf(inMEPConnector);
                                break;
                            }
                        }
                    }

                    // When none of the node's in-connectors is among the origin's out-connectors,
                    // the first one (the supply connector set above) is added.
                    if (!bFound && node.InConnectors.Count > 0) {
                        nodeOrigin.OutConnectors.Add(node.InConnectors[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Collects every connection that has fromNode at either end, which treats connections as
        /// undirected. Node names are matched with ordinal string equality, and the result keeps
        /// the order of junctionConnections and is empty when nothing matches.
        /// </summary>
        private static List<Connection> GetDirectConnectionsList(string fromNode, List<Connection> junctionConnections) {
            // get list of directly connected nodes
            List<Connection> listConnections = new List<Connection>();

            // find the direct Connections first.
            foreach (var connection in junctionConnections) {
                if (connection.Node1 == fromNode || connection.Node2 == fromNode) {
                    listConnections.Add(connection);
                }
            }
            return listConnections;
        }

        /// <summary>
        /// Depth-first search from fromNode. Neighbours that are junction boxes are searched
        /// further, and any other neighbour is collected as a result. For example, with A–J1, J1–B,
        /// J1–J2 and J2–C, starting at A returns B and then C. fromNode is marked visited first, so
        /// a loop back to it is not followed.
        /// </summary>
        private static List<string> RecursiveSearchForNodeConnections(string fromNode, List<Connection> junctionConnections, ref List<string> visitedNodes) {
            visitedNodes.Add(fromNode);

            var listConnections = new List<string>();

            foreach (var connection in GetDirectConnectionsList(fromNode, junctionConnections)) {
                // Takes whichever end of the connection is not fromNode, since a connection can be
                // stored in either direction.
                string toNode = (connection.Node1 == fromNode) ? connection.Node2 : connection.Node1;
                if (visitedNodes.Contains(toNode) == false) {
                    // Only junction-box names are followed further. Collected equipment nodes are
                    // not added to visitedNodes, so one reached by two routes, such as A–B
                    // directly and A–J1–B, appears twice in the result.
                    if (Calrerel.MepSystems.Electrical.System.Project.IsJBoxName(toNode) == false) {
                        listConnections.Add(toNode);
                    } else {
                        // recurse search
                        List<string> test = RecursiveSearchForNodeConnections(toNode, junctionConnections, ref visitedNodes);
                        // Results from the nested search are added right after the direct
                        // neighbours found so far, so results appear in search order.
                        if (test.Count > 0) {
                            listConnections.AddRange(test);
                        }
                    }
                }
            }
            return listConnections;
        }

        /// <summary>
        /// Each call starts a new visited list, so separate calls share no state and a node visited
        /// in one search is not skipped in the next.
        /// </summary>
        private static List<string> GetConnectedNodesList(string fromNode, List<Connection> junctionConnections) {
            var visitedNodes = new List<string>();

            return RecursiveSearchForNodeConnections(fromNode, junctionConnections, ref visitedNodes);
        }
    }
}
