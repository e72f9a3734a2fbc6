/*
 * Matches one Revit conduit system graph to an equipment connector in the schematic project model
 * and then pushes wire and parameter data back onto the Revit elements.
 * UpdateEquipmentConnectorFromRevitSystemGraph first settles the two end node names. It tries the
 * element's parameters through TryReadValuesFromElement, then the anchor conduit's From/To, then,
 * when automatic detection is on, the shared junctionConnections list and a geometric panel and
 * junction box search. It then finds or creates the connector between the resolved nodes in
 * _project. When one end is still unresolved it may call itself once more, guarded by the
 * bInRecursiveUpdateCall field. The junctionConnections and processedRunIds lists are passed by
 * ref and keep growing across calls, so the order in which graphs are processed affects which run
 * ids and junction substitutions each one gets.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Calrerel.Electrical.Revit.Caches;
using Calrerel.Electrical.Revit.Model;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical.System;
using Calrerel.MepSystems.FeederSchedule;
using Calrerel.MepSystems.Logging;
using Calrerel.MepSystems.Model;
using Calrerel.Revit.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calrerel.Electrical.Revit.Schematic
{
    public partial class SchematicControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the connector linked to keyElement's system graph, or null when neither end node
        /// resolves to a known connector and no new one is created. It appends to the caller's
        /// junctionConnections and processedRunIds lists and passes validJunctionBoxElementIds on
        /// to CalculatePanelsAndJunctions. With bIsOnDocumentChange set, the junction lookup and
        /// the junction box substitutions are skipped, and parameter data is passed on to
        /// GetDataToSetElementToFromBasedAndRunId before re-resolving.
        /// </summary>
        private EquipmentConnector UpdateEquipmentConnectorFromRevitSystemGraph(global::Autodesk.Revit.DB.Element keyElement, ExcelImportConfiguration configuration, SystemGraph systemGraph, int iSourceDocumentIndex, ref Dictionary<global::Autodesk.Revit.DB.Document, List<global::Autodesk.Revit.DB.ElementId>> validPanelAndRoomElementIds, ref Dictionary<global::Autodesk.Revit.DB.Document, List<global::Autodesk.Revit.DB.ElementId>> validJunctionBoxElementIds, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor, ref List<Connection> junctionConnections, bool bIsOnDocumentChange, ref List<string> processedRunIds)
        {
            // Update the connector
            EquipmentConnector equipmentConnector = null;

            // Stay null unless the matching name is a key of _project.AllEquipmentNodes; most
            // later branches test these rather than the raw names.
            EquipmentNode equipmentNodeFrom = null;
            EquipmentNode equipmentNodeTo = null;

            string node1name = String.Empty;
            string node2name = String.Empty;

            // Empty unless a parameter, an existing connector or the automatic run id choice below
            // supplies one; connectors are matched on it later.
            string runIdParameterValue = String.Empty;

            // When a junction box name is replaced by the node on its far side, the replaced
            // junction name is kept here. UpdateConnectorSourceInfo then still receives the
            // junction name while the connector itself is keyed to real equipment.
            string originalUpdatedFrom = String.Empty;
            string originalUpdatedTo = String.Empty;

            // A false result means all three outputs are empty strings, so the conduit's own
            // From/To can fill the node names without being mixed with parameter values.
            if (!TryReadValuesFromElement(keyElement, configuration, out runIdParameterValue, out node1name, out node2name))
            {
                if (systemGraph.SystemNode.AnchorConnectable is IConduit)
                {
                    IConduit conduit = systemGraph.SystemNode.AnchorConnectable as IConduit;
                    node1name = conduit.From;
                    node2name = conduit.To;
                }
            }

            bool bUseAutomaticNodeDetection = Setup.Instance.AutomaticSchematicNodeDetection;
            // A single connectable flagged ExcludeFromNodeDetection turns automatic detection off
            // for the whole graph.
            bool bExcludeUsingNodeDetection = systemGraph.GetAllConnectables().Any(x => ((WireWorksConduitConnectable)x).ExcludeFromNodeDetection);

            // Now check the automatically defined node names, if they are empty/missing the parameter based node names above
            if (bUseAutomaticNodeDetection 
                && !bExcludeUsingNodeDetection 
                && keyElement != null
                && string.IsNullOrEmpty(node1name) && string.IsNullOrEmpty(node2name)
                && !bIsOnDocumentChange)
            {
                // Reuses a connection recorded by an earlier call for the same element id. This
                // only happens when neither parameters nor the conduit supplied a name, so
                // explicit names always take priority over detected ones.
                Connection connection = junctionConnections.FirstOrDefault(x => x.Element != null && x.Element.Id.IntegerValue == keyElement.Id.IntegerValue);
                if (connection != null)
                {
                    node1name = connection.Node1;
                    node2name = connection.Node2;

                    // If node1 is a junction box, it is replaced by the first node connected to it
                    // that is not node2. Example: the connection is JB-1 to P2 and JB-1 connects
                    // to [P1, P2], so node1 becomes P1 and originalUpdatedFrom keeps JB-1. With no
                    // other neighbour the junction name stays.
                    if (Project.IsJBoxName(node1name))
                    {
                        List<string> connectedNodes = GetConnectedNodesList(node1name, junctionConnections);
                        string otherNode = connectedNodes.FirstOrDefault(x => x != node2name);

                        if (!string.IsNullOrEmpty(otherNode))
                        {
                            originalUpdatedFrom = node1name;
                            node1name = otherNode;
                        }
                    }

                    // Mirror of the step above for the destination end. It compares against node1
                    // as it stands after that step, so both ends cannot collapse to the same
                    // neighbour.
                    if (Project.IsJBoxName(node2name))
                    {
                        List<string> connectedNodes = GetConnectedNodesList(node2name, junctionConnections);
                        string otherNode = connectedNodes.FirstOrDefault(x => x != node1name);

                        if (!string.IsNullOrEmpty(otherNode))
                        {
                            originalUpdatedTo = node2name;
                            node2name = otherNode;
                        }
                    }
                }
            }

            // Names that are not keys of AllEquipmentNodes leave the matching node null. This
            // includes junction box names that could not be replaced.
            if (!string.IsNullOrEmpty(node1name) && _project.AllEquipmentNodes.ContainsKey(node1name))
            {
                equipmentNodeFrom = _project.AllEquipmentNodes[node1name];
            }

            if (!string.IsNullOrEmpty(node2name) && _project.AllEquipmentNodes.ContainsKey(node2name))
            {
                equipmentNodeTo = _project.AllEquipmentNodes[node2name];
            }

            // If the To node already has an out connector pointing back at the From node, the pair
            // is reversed to follow that connector's direction. Example: From=A and To=B, where B
            // has an out connector to A, gives node1=B and node2=A, so the connector search at the
            // end finds it on A's... on B's OutConnectors.
            if (bUseAutomaticNodeDetection && !bExcludeUsingNodeDetection && equipmentNodeFrom != null && equipmentNodeTo != null)
            {
                foreach (EquipmentConnector connector in equipmentNodeTo.OutConnectors)
                {
                    if (connector.DestinationKey == node1name)
                    {
                        node1name = equipmentNodeTo.Name;
                        node2name = equipmentNodeFrom.Name;

                        equipmentNodeFrom = _project.AllEquipmentNodes[node1name];
                        equipmentNodeTo = _project.AllEquipmentNodes[node2name];
                        break;
                    }
                }

                // With no run id from parameters, the run id is taken from the From node's
                // connector to node2. When that connector carries several run ids, the first one
                // not yet in processedRunIds is taken and recorded. Example: RunIDs [R1, R2] with
                // R1 already processed gives R2. If every id is processed, or there is only one,
                // the first id is kept and nothing is recorded.
                if (string.IsNullOrEmpty(runIdParameterValue))
                {
                    foreach (EquipmentConnector connector in equipmentNodeFrom.OutConnectors)
                    {
                        if (connector.DestinationKey == node2name)
                        {
                            // Assume the first runid is the selection run id...
                            runIdParameterValue = connector.RunIDs.FirstOrDefault();

                            if (!string.IsNullOrEmpty(runIdParameterValue))
                            {
                                if (connector.RunIDs.Count > 1)
                                {
                                    foreach (string runId in connector.RunIDs)
                                    {
                                        if (!processedRunIds.Contains(runId))
                                        {
                                            runIdParameterValue = runId;
                                            processedRunIds.Add(runId);
                                            break;
                                        }
                                    }
                                }

                                break;
                            }
                        }
                    }
                }
                   
            }

            // Names found by the geometric search; these, not node1name/node2name, are what
            // UpdateConnectorSourceInfo receives for the connector ends.
            string node1nameGeoFound = string.Empty;
            string node2nameGeoFound = string.Empty;

            // Give preference to node matching when there are 2 nodes that the element is found touching
            // If there is no conduit run id attached to the element and there are 2 panels a false juncture can happen
            // So find it here and apply the run id of the panel that the element is weilding...
            if (equipmentNodeFrom != null || equipmentNodeTo != null || (bUseAutomaticNodeDetection && !bExcludeUsingNodeDetection))
            {
                // Built fresh on each call from the resolved nodes' Revit handles. Rooms are kept
                // apart from other equipment elements, both grouped by owning document.
                Dictionary<global::Autodesk.Revit.DB.Document, List<global::Autodesk.Revit.DB.ElementId>> validElementIds = new Dictionary<Document, List<ElementId>>();
                Dictionary<global::Autodesk.Revit.DB.Document, List<global::Autodesk.Revit.DB.ElementId>> roomElementIds = new Dictionary<Document, List<ElementId>>();

                if (equipmentNodeFrom != null)
                {
                    Dictionary<string, List<string>> fromUniqueIdsInDocuments = equipmentNodeFrom.AllRevitUniqueHandles();
                    foreach (string documentPath in fromUniqueIdsInDocuments.Keys)
                    {
                        // The handles are grouped by source document path, so each group is
                        // resolved in its own document before its unique ids are looked up.
                        var document = GetDocumentForProjectSourceDocument(documentPath);

                        foreach (var fromUnqiueId in fromUniqueIdsInDocuments[documentPath])
                        {
                            global::Autodesk.Revit.DB.Element element = document.GetElement(fromUnqiueId);
                            // Handles whose elements are missing or no longer valid are skipped
                            // silently, so a node with only stale handles adds nothing.
                            if (element != null && element.IsValidObject)
                            {
                                if (element is Room)
                                {
                                    if (!roomElementIds.ContainsKey(element.Document))
                                    {
                                        roomElementIds[element.Document] = new List<ElementId>();
                                    }

                                    roomElementIds[element.Document].Add(element.Id);
                                }
                                else
                                {
                                    if (!validElementIds.ContainsKey(element.Document))
                                    {
                                        validElementIds[element.Document] = new List<ElementId>();
                                    }

                                    validElementIds[element.Document].Add(element.Id);
                                }
                            }
                        }
                    }
                }

                // Same collection for the destination node, added into the same two dictionaries,
                // so both ends' elements are offered to the geometric search together.
                if (equipmentNodeTo != null)
                {
                    Dictionary<string, List<string>> toUniqueIdsInDocuments = equipmentNodeTo.AllRevitUniqueHandles();
                    foreach (string documentPath in toUniqueIdsInDocuments.Keys)
                    {
                        var document = GetDocumentForProjectSourceDocument(documentPath);

                        foreach (var toUnqiueId in toUniqueIdsInDocuments[documentPath])
                        {
                            global::Autodesk.Revit.DB.Element element = document.GetElement(toUnqiueId);
                            if (element != null && element.IsValidObject)
                            {
                                if (element is Room)
                                {
                                    if (!roomElementIds.ContainsKey(element.Document))
                                    {
                                        roomElementIds[element.Document] = new List<ElementId>();
                                    }

                                    roomElementIds[element.Document].Add(element.Id);
                                }
                                else
                                {
                                    if (!validElementIds.ContainsKey(element.Document))
                                    {
                                        validElementIds[element.Document] = new List<ElementId>();
                                    }

                                    validElementIds[element.Document].Add(element.Id);
                                }
                            }
                        } 
                    }
                }

                // The search runs when there is at least one candidate element, or when automatic
                // detection is on even without candidates.
                if (validElementIds.Count > 0 || roomElementIds.Count > 0 || (bUseAutomaticNodeDetection && !bExcludeUsingNodeDetection))
                {
                    global::Autodesk.Revit.DB.Element ElementIsTouchingPanel1 = null; 
                    global::Autodesk.Revit.DB.Element ElementIsTouchingPanel2 = null;
                    bool bIsNodeIdentifiedTouchable = false;

                    // Searched between the graph's anchor connectable and its last connectable.
                    // The two out elements are converted to node names just below.
                    CalculatePanelsAndJunctions(systemGraph.SystemNode.AnchorConnectable, systemGraph.LastConnectable(),
                        ref validElementIds, ref roomElementIds, ref validJunctionBoxElementIds, 
                        out ElementIsTouchingPanel1, out ElementIsTouchingPanel2, 
                        bUseAutomaticNodeDetection, out bIsNodeIdentifiedTouchable);

                    node1nameGeoFound = GetPanelOrJunctionBoxName(ElementIsTouchingPanel1);
                    node2nameGeoFound = GetPanelOrJunctionBoxName(ElementIsTouchingPanel2);

                    // A connection is recorded when the search flags a touching node, or when one
                    // found end is a junction box and the other is non-empty. Junction is set only
                    // when the touching flag was not set.
                    if (bIsNodeIdentifiedTouchable || 
                        (Project.IsJBoxName(node1nameGeoFound) && !string.IsNullOrEmpty(node2nameGeoFound)) || 
                        (Project.IsJBoxName(node2nameGeoFound) && !string.IsNullOrEmpty(node1nameGeoFound)))
                    {
                        // Duplicate guard: the same element with the same two names in either
                        // order is recorded only once.
                        if (!junctionConnections.Any(x => (x.Node1 == node1nameGeoFound && x.Node2 == node2nameGeoFound && x.Element.Id == keyElement.Id) ||
                            (x.Node1 == node2nameGeoFound && x.Node2 == node1nameGeoFound && x.Element.Id == keyElement.Id)))
                        {
                            Connection connection = new Connection()
                            {
                                Added = false,
                                Junction = !bIsNodeIdentifiedTouchable,
                                Node1 = node1nameGeoFound,
                                Node2 = node2nameGeoFound,
                                Element = keyElement,
                                SystemGraph = systemGraph,
                            };

                            junctionConnections.Add(connection);
                        }
                        else if (bUseAutomaticNodeDetection && !bExcludeUsingNodeDetection && !bIsOnDocumentChange)
                        {
                            if (Project.IsJBoxName(node1nameGeoFound))
                            {
                                List<string> connectedNodes = GetConnectedNodesList(node1nameGeoFound, junctionConnections);
                                string otherNode = connectedNodes.FirstOrDefault(x => x != node2nameGeoFound);

                                if (!string.IsNullOrEmpty(otherNode))
                                {
                                    originalUpdatedFrom = node1nameGeoFound;
                                    node1nameGeoFound = otherNode;
                                }
                            }

                            if (Project.IsJBoxName(node2nameGeoFound))
                            {
                                List<string> connectedNodes = GetConnectedNodesList(node2nameGeoFound, junctionConnections);
                                string otherNode = connectedNodes.FirstOrDefault(x => x != node1nameGeoFound);

                                if (!string.IsNullOrEmpty(otherNode))
                                {
                                    originalUpdatedTo = node2nameGeoFound;
                                    node2nameGeoFound = otherNode;
                                }
                            }
                        }
                    }

                    // If the search returned the ends reversed relative to the resolved From/To
                    // nodes, both the found names and the kept junction names are swapped together
                    // so each pair stays aligned.
                    if ((equipmentNodeFrom != null && equipmentNodeFrom.Key == node2nameGeoFound) ||
                        (equipmentNodeTo != null && equipmentNodeTo.Key == node1nameGeoFound))
                    {
                        string temp = node2nameGeoFound;
                        node2nameGeoFound = node1nameGeoFound;
                        node1nameGeoFound = temp;

                        temp = originalUpdatedTo;
                        originalUpdatedTo = originalUpdatedFrom;
                        originalUpdatedFrom = temp;

                        // After the swap, an empty found end falls back to its node's key, but
                        // only for a manually reconciled node.
                        if (string.IsNullOrEmpty(node2nameGeoFound) && equipmentNodeFrom != null && equipmentNodeFrom.IsManuallyReconciled)
                        {
                            node2nameGeoFound = equipmentNodeFrom.Key;
                        }

                        if (string.IsNullOrEmpty(node1nameGeoFound) && equipmentNodeTo != null && equipmentNodeTo.IsManuallyReconciled)
                        {
                            node1nameGeoFound = equipmentNodeTo.Key;
                        }
                    }
                    else
                    {
                        // Same fallback without a swap: an empty found end takes the key of its
                        // manually reconciled node.
                        if (string.IsNullOrEmpty(node1nameGeoFound) && equipmentNodeFrom != null && equipmentNodeFrom.IsManuallyReconciled)
                        {
                            node1nameGeoFound = equipmentNodeFrom.Key;
                        }

                        if (string.IsNullOrEmpty(node2nameGeoFound) && equipmentNodeTo != null && equipmentNodeTo.IsManuallyReconciled)
                        {
                            node2nameGeoFound = equipmentNodeTo.Key;
                        }
                    }
                }
            }

            // The From node is searched for an out connector to node2 that carries the chosen run
            // id. An empty run id only matches a connector that holds an empty id.
            if (equipmentNodeFrom != null)
            {
                bool bRunIdFoundAndApplied = false;

                // find an used RunID...
                foreach (EquipmentConnector connector in equipmentNodeFrom.OutConnectors)
                {
                    if (connector.Destination != null && connector.Destination.Key == node2name && connector.RunIDs.Contains(runIdParameterValue))
                    {
                        equipmentConnector = connector;
                        connector.Origin = equipmentNodeFrom;

                        // For each end, the kept junction name is passed when there is one,
                        // otherwise the geometrically found name.
                        UpdateConnectorSourceInfo(connector, iSourceDocumentIndex, systemGraph, !string.IsNullOrEmpty(originalUpdatedFrom) ? originalUpdatedFrom : node1nameGeoFound, !string.IsNullOrEmpty(originalUpdatedTo) ? originalUpdatedTo : node2nameGeoFound, runIdParameterValue, workSharingFailuresPreprocessor);
                        bRunIdFoundAndApplied = true;
                        break;
                    }
                }

                // A new connector is created only when both nodes have Excel source info, or when
                // Revit-only conduit runs are enabled in Setup.
                if (!bRunIdFoundAndApplied && 
                    ((equipmentNodeFrom.SourceInfoContainsExcel && equipmentNodeTo != null && equipmentNodeTo.SourceInfoContainsExcel) || Setup.Instance.IncludeRevitOnlyConduitRuns))
                {
                    EquipmentConnector newEquipementConnector = new EquipmentConnector(_project);
                    // A fresh GUID gives the connector a unique key in AllEquipmentConnectors.
                    newEquipementConnector.Name = Guid.NewGuid().ToString();
                    equipmentConnector = newEquipementConnector;
                    _project.AllEquipmentConnectors[newEquipementConnector.Name] = newEquipementConnector;

                    UpdateConnectorSourceInfo(newEquipementConnector, iSourceDocumentIndex, systemGraph,
                        !string.IsNullOrEmpty(originalUpdatedFrom) ? originalUpdatedFrom : node1nameGeoFound,
                        !string.IsNullOrEmpty(originalUpdatedTo) ? originalUpdatedTo : node2nameGeoFound,
                        runIdParameterValue, workSharingFailuresPreprocessor);

                    equipmentNodeFrom.OutConnectors.Add(newEquipementConnector);
                    newEquipementConnector.Origin = equipmentNodeFrom;

                    // Without a To node, the connector is dropped from the project registry again.
                    // It stays in the From node's OutConnectors and is still returned.
                    if (equipmentNodeTo != null)
                    {
                        equipmentNodeTo.InConnectors.Add(newEquipementConnector);
                        newEquipementConnector.Destination = equipmentNodeTo;
                    }
                    else
                    {
                        Project.AllEquipmentConnectors.Remove(newEquipementConnector.Name);
                    }
                }
            }
            else if (equipmentNodeTo != null)
            {
                // With only a To node known, its first in-connector is reused whatever its origin
                // or run id.
                if (equipmentNodeTo.InConnectors.Count > 0)
                {
                    equipmentConnector = equipmentNodeTo.InConnectors[0];

                    // When the To node was found at the first geometric end, the end names are
                    // passed in reverse so the To node keeps the destination position.
                    if (equipmentNodeTo.Key == node1nameGeoFound)
                    {
                        UpdateConnectorSourceInfo(equipmentNodeTo.InConnectors[0], iSourceDocumentIndex, systemGraph, !string.IsNullOrEmpty(originalUpdatedTo) ? originalUpdatedTo : node2nameGeoFound, !string.IsNullOrEmpty(originalUpdatedFrom) ? originalUpdatedFrom : node1nameGeoFound, runIdParameterValue, workSharingFailuresPreprocessor);
                    }
                    else
                    {
                        UpdateConnectorSourceInfo(equipmentNodeTo.InConnectors[0], iSourceDocumentIndex, systemGraph, !string.IsNullOrEmpty(originalUpdatedFrom) ? originalUpdatedFrom : node1nameGeoFound, !string.IsNullOrEmpty(originalUpdatedTo) ? originalUpdatedTo : node2nameGeoFound, runIdParameterValue, workSharingFailuresPreprocessor);
                    }
                }
                else if (equipmentNodeTo.InConnectors.Count == 0 || equipmentNodeTo.InConnectors == null)
                {
                    // A new in-connector is made only if node1name names a known node or the To
                    // node was found geometrically at the first end. Otherwise the result stays
                    // null here.
                    if ((!string.IsNullOrEmpty(node1name) && _project.AllEquipmentNodes.ContainsKey(node1name)) || equipmentNodeTo.Key == node1nameGeoFound)
                    {
                        EquipmentConnector newEquipementConnector = new EquipmentConnector(_project);
                        newEquipementConnector.Name = Guid.NewGuid().ToString();
                        equipmentConnector = newEquipementConnector;
                        _project.AllEquipmentConnectors[newEquipementConnector.Name] = newEquipementConnector;

                        if (equipmentNodeTo.Key == node1nameGeoFound)
                        {
                            UpdateConnectorSourceInfo(newEquipementConnector, iSourceDocumentIndex, systemGraph, !string.IsNullOrEmpty(originalUpdatedTo) ? originalUpdatedTo : node2nameGeoFound, !string.IsNullOrEmpty(originalUpdatedFrom) ? originalUpdatedFrom : node1nameGeoFound, runIdParameterValue, workSharingFailuresPreprocessor);
                        }
                        else
                        {
                            UpdateConnectorSourceInfo(newEquipementConnector, iSourceDocumentIndex, systemGraph, !string.IsNullOrEmpty(originalUpdatedFrom) ? originalUpdatedFrom : node1nameGeoFound, !string.IsNullOrEmpty(originalUpdatedTo) ? originalUpdatedTo : node2nameGeoFound, runIdParameterValue, workSharingFailuresPreprocessor);
                        }

                        equipmentNodeTo.InConnectors.Add(newEquipementConnector);
                        newEquipementConnector.Destination = equipmentNodeTo;
                    }
                }
            }

            ElementParameterUpdateManager elementParameterUpdateManager = ElementParameterUpdateManager.Instance;
            // Second pass for a one-ended or unresolved graph. It runs only at the outer level and
            // only with a configuration. It looks for any existing connector that joins the two
            // geometrically found ends, directly or through a junction box.
            if (!bInRecursiveUpdateCall && configuration != null)
            {
                if (equipmentNodeFrom == null || equipmentNodeTo == null)
                {
                    List<string> connectables = systemGraph.GetAllConnectableUniqueIds();
                    if (connectables.Count > 0)
                    {
                        bool foundExistingRunId = false;

                        string foundRunID = "";
                        string foundNode1 = "";
                        string foundNode2 = "";

                        // Needs two distinct, non-empty found ends; a graph touching the same node
                        // at both ends skips the search.
                        if (!foundExistingRunId && !string.IsNullOrEmpty(node1nameGeoFound) && !string.IsNullOrEmpty(node2nameGeoFound) && node1nameGeoFound != node2nameGeoFound)
                        {
                            var nodePairs = _project.AllEquipmentConnectors;

                            foreach (EquipmentConnector pair in nodePairs.Values)
                            {
                                if (pair.Origin != null && pair.Destination != null)
                                {
                                    bool includeConduit = false;
                                    // Direct match in either direction between the connector's
                                    // origin/destination and the two found ends.
                                    if (pair.Origin.Key == node1nameGeoFound && pair.Destination.Key == node2nameGeoFound)
                                    {
                                        includeConduit = true;
                                    }
                                    else if (pair.Origin.Key == node2nameGeoFound && pair.Destination.Key == node1nameGeoFound)
                                    {
                                        includeConduit = true;
                                    }
                                    else if ((pair.Origin.Key == node1nameGeoFound && Project.IsJBoxName(node2nameGeoFound)) ||
                                            pair.Origin.Key == node2nameGeoFound && Project.IsJBoxName(node1nameGeoFound))
                                    {
                                        List<string> connectedNodes = GetConnectedNodesList(pair.Origin.Key == node1nameGeoFound ? node2nameGeoFound : node1nameGeoFound, junctionConnections);

                                        if (connectedNodes.Contains(pair.Destination.Key))
                                        {
                                            includeConduit = true;
                                        }
                                    }
                                    else if ((Project.IsJBoxName(node1nameGeoFound) && pair.Destination.Key == node2nameGeoFound) ||
                                        Project.IsJBoxName(node2nameGeoFound) && pair.Destination.Key == node1nameGeoFound)
                                    {
                                        List<string> connectedNodes = GetConnectedNodesList(pair.Destination.Key == node1nameGeoFound ? node2nameGeoFound : node1nameGeoFound, junctionConnections);

                                        if (connectedNodes.Contains(pair.Origin.Key))
                                        {
                                            includeConduit = true;
                                        }
                                    }
                                    else if (Project.IsJBoxName(node1nameGeoFound) && Project.IsJBoxName(node2nameGeoFound))
                                    {
                                        List<string> connectedNodes = GetConnectedNodesList(node1nameGeoFound, junctionConnections);
                                        if (connectedNodes.Contains(pair.Origin.Key) && connectedNodes.Contains(pair.Destination.Key))
                                        {
                                            includeConduit = true;
                                        }
                                    }

                                    // The first matching connector in dictionary order wins; its
                                    // first run id may be null if it has none.
                                    if (includeConduit)
                                    {
                                        foundExistingRunId = true;
                                        foundRunID = pair.RunIDs.FirstOrDefault();
                                        foundNode1 = pair.Origin.Key;
                                        foundNode2 = pair.Destination.Key;
                                        break;
                                    }
                                }
                            }
                        }

                        if (foundExistingRunId && (!string.IsNullOrEmpty(foundRunID) || !string.IsNullOrEmpty(foundNode1) || !string.IsNullOrEmpty(foundNode2)))
                        {
                            // On document change, the found run id and ends are passed on for
                            // every graph element and for each run-id element cached for it. Each
                            // run-id element is processed once even when shared by several
                            // conduits.
                            if (bIsOnDocumentChange)
                            {
                                try
                                {
                                    List<ElementId> processedRunIdElementIds = new List<ElementId>();
                                    foreach (string connectableId in connectables)
                                    {
                                        Element connectableElement = _document.GetElement(connectableId);
                                        if (connectableElement != null && connectableElement.IsValidObject)
                                        {
                                            var elementIdsSet = ElementIdToRunIdsCache.GetConduitRunIds(connectableElement);
                                            foreach (ElementId runIdElementId in elementIdsSet)
                                            {
                                                if (!processedRunIdElementIds.Contains(runIdElementId))
                                                {
                                                    Element runIdElement = _document.GetElement(runIdElementId);
                                                    if (runIdElement != null && runIdElement.IsValidObject)
                                                    {
                                                        GetDataToSetElementToFromBasedAndRunId(runIdElement, configuration, foundRunID, foundNode1, foundNode2, bUseAutomaticNodeDetection);
                                                        processedRunIdElementIds.Add(runIdElementId);
                                                    }
                                                }
                                            }

                                            GetDataToSetElementToFromBasedAndRunId(connectableElement, configuration, foundRunID, foundNode1, foundNode2, bUseAutomaticNodeDetection);
                                        }
                                    }
                                }
                                catch (Exception exc) { LogManager.Logger.Error(exc, "There was an unexpected error in SchematicControl.UpdateEquipmentConnectorFromRevitSystemGraph()."); }
                            }

                            // The flag makes the nested call skip this pass and the hookup update,
                            // so recursion is at most one level deep. The nested call re-reads
                            // keyElement from scratch, and its result replaces the connector found
                            // so far.
                            bInRecursiveUpdateCall = true;
                            equipmentConnector = UpdateEquipmentConnectorFromRevitSystemGraph(keyElement, configuration, systemGraph, iSourceDocumentIndex, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, workSharingFailuresPreprocessor, ref junctionConnections, bIsOnDocumentChange, ref processedRunIds);
                            bInRecursiveUpdateCall = false;

                            // The outer call uses the found run id for the hookup source info
                            // lookup below, even though the nested call chose its own.
                            if (!string.IsNullOrEmpty(foundRunID))
                            {
                                runIdParameterValue = foundRunID;
                            }

                            {
                                // Marks this element's junction connection, matched by unique id,
                                // as Added once it has been resolved through the found connector.
                                Connection connection = junctionConnections.FirstOrDefault(x => x.Element.UniqueId == keyElement.UniqueId);  
                                if (connection != null && connection.Junction)
                                {
                                    connection.Added = true;
                                }
                            }
                        }
                    }
                }
            }

            // Hookup parameters are written once, by the outer call, and only when a connector was
            // resolved.
            if (!bInRecursiveUpdateCall && equipmentConnector != null)
            {
                // update parameters on hookups...
                var sourceInformation = equipmentConnector.SourceInfoContainsExcel ? equipmentConnector.ExcelSourceInformation.FirstOrDefault(x => (x as SourceInformationConnector).RunID == runIdParameterValue) : default(SourceInformationBase);
                // Revit source info must match the run id and also contain keyElement, so data
                // comes from the run this element belongs to.
                var revitSourceInformation = equipmentConnector.SourceInfoContainsRevit ? equipmentConnector.RevitSourceInformation.FirstOrDefault(x => (x as SourceInformationConnector).RunID == runIdParameterValue && x.UniqueIds.Contains(keyElement.UniqueId)) : default(SourceInformationBase);

                SourceInformationBase applySourceInfo = sourceInformation;
                // On document change, Revit source info that already carries wires takes the place
                // of the Excel info; otherwise only Excel info is applied.
                if (bIsOnDocumentChange && revitSourceInformation != null && (revitSourceInformation as SourceInformationConnector).Wires.Count > 0)
                {
                    applySourceInfo = revitSourceInformation;
                }
                
                if (applySourceInfo != null)
                {
                    List<ElementId> setTargetElementIds = new List<ElementId>();
                    // Because && binds tighter than ||, this holds when any one group (general,
                    // phase, neutral or ground wire) has all four of its targets mapped. Example:
                    // only the four phase targets set is enough.
                    if (configuration.WorksheetMap.WireDatabaseMapping.Target != null &&
                        configuration.WorksheetMap.WireTypeMapping.Target != null &&
                        configuration.WorksheetMap.WireSizeMapping.Target != null &&
                        configuration.WorksheetMap.WireInsulationMapping.Target != null &&
                        configuration.WorksheetMap.WireQuantityMapping.Target != null ||
                        configuration.WorksheetMap.PhaseWireTypeMapping.Target != null &&
                        configuration.WorksheetMap.PhaseWireSizeMapping.Target != null &&
                        configuration.WorksheetMap.PhaseWireInsulationMapping.Target != null &&
                        configuration.WorksheetMap.PhaseWireQuantityMapping.Target != null ||
                        configuration.WorksheetMap.NeutralWireTypeMapping.Target != null &&
                        configuration.WorksheetMap.NeutralWireSizeMapping.Target != null &&
                        configuration.WorksheetMap.NeutralWireInsulationMapping.Target != null &&
                        configuration.WorksheetMap.NeutralWireQuantityMapping.Target != null ||
                        configuration.WorksheetMap.GroundTypeMapping.Target != null &&
                        configuration.WorksheetMap.GroundSizeMapping.Target != null &&
                        configuration.WorksheetMap.GroundInsulationMapping.Target != null &&
                        configuration.WorksheetMap.GroundQuantityMapping.Target != null)
                    {
                        GetDataToApplyWireDataToRevitUniqueHandles(equipmentConnector.AllRevitUniqueHandles(), applySourceInfo,
                            equipmentConnector, configuration, ref setTargetElementIds, workSharingFailuresPreprocessor);
                    }

                    // Per-element values and totals are written only when Excel info exists and
                    // the configuration has set-value mappings. Per-element values go to the Revit
                    // source info's elements, and totals to the connector.
                    if (sourceInformation != null && configuration.HasSetParameterValueMappings())
                    {
                        List<ElementId> setTargetElementIds2 = new List<ElementId>();

                        if (revitSourceInformation != null)
                        {
                            GetDataToApplyToRevitUniqueHandles(Document, revitSourceInformation.UniqueIds, sourceInformation, equipmentConnector, configuration, ref setTargetElementIds2, true, workSharingFailuresPreprocessor);
                        }

                        GetDataToApplyTotalsToRevitUniqueHandles(equipmentConnector, configuration, ref setTargetElementIds2, workSharingFailuresPreprocessor);
                    }
                }
            }

            return equipmentConnector;
        }

        /// <summary>
        /// Tries two ways to find an existing, fully connected connector for the element: first by
        /// its run id parameter, then by its origin/destination parameters. Returns true only when
        /// one is found. Parameter values that match no connector count as not found, so the caller
        /// falls back to the conduit's From/To.
        /// </summary>
        private bool TryReadValuesFromElement(Element element, ExcelImportConfiguration configuration, out string runIdParameterValue, out string fromParameterValue, out string toParameterValue)
        {
            runIdParameterValue = string.Empty;
            fromParameterValue = string.Empty;
            toParameterValue = string.Empty;

            if (configuration != null && element != null && element.IsValidObject)
            {
                if (configuration.WorksheetMap.RunIDMapping != null)
                {
                    string runIdValue;
                    if (ParameterHelper.LookupParameterValue(element, configuration.WorksheetMap.RunIDMapping.ParameterName, out runIdValue) && !string.IsNullOrEmpty(runIdValue))
                    {
                        // Takes the first connector holding this run id that has both ends; a run
                        // id shared by several connectors resolves to whichever comes first.
                        EquipmentConnector existingConn = _project.AllEquipmentConnectors.Values.FirstOrDefault(x => x.RunIDs.Contains(runIdValue) && x.Origin != null && x.Destination != null);
                        if (existingConn != null)
                        {
                            runIdParameterValue = runIdValue;
                            fromParameterValue = existingConn.Origin.Key;
                            toParameterValue = existingConn.Destination.Key;
                            return true;
                        }
                    }
                }

                if (configuration.WorksheetMap.EquipmentOriginMapping != null && configuration.WorksheetMap.EquipmentDestinationMapping != null)
                {
                    string fromValue, toValue;
                    if (ParameterHelper.LookupParameterValue(element, configuration.WorksheetMap.EquipmentOriginMapping.ParameterName, out fromValue) &&
                        ParameterHelper.LookupParameterValue(element, configuration.WorksheetMap.EquipmentDestinationMapping.ParameterName, out toValue) &&
                        !string.IsNullOrEmpty(fromValue) && !string.IsNullOrEmpty(toValue))
                    {
                        // The origin and destination must match in this exact direction; a
                        // reversed pair is not found here.
                        EquipmentConnector connector = _project.AllEquipmentConnectors.Values.FirstOrDefault(x => x.Origin != null && x.Origin.Key == fromValue && x.Destination != null && x.Destination.Key == toValue);
                        if (connector != null)
                        {
                            // Run id is the connector's first one, or null if it has none, even
                            // though the origin/destination lookup succeeded.
                            runIdParameterValue = connector.RunIDs.FirstOrDefault();
                            fromParameterValue = connector.Origin.Key;
                            toParameterValue = connector.Destination.Key;
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
