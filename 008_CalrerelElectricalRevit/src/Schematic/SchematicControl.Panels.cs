using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Model;
using Calrerel.Revit.MepSystems.Model;

namespace Calrerel.Electrical.Revit.Schematic
{
    /// <summary>
    /// Finds what the open ends of a traced run end at: a panel or junction box the end is
    /// connected to or reaches within the panel tolerances, else a room it reaches within the
    /// room tolerances. The tolerances are feet: "extend" is how far the run is carried on past
    /// its end, "radius" how far beside that line an element may lie.
    /// </summary>
    public partial class SchematicControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Connection points closer than this (feet) are the same point.
        /// </summary>
        private const double PointTolerance = 0.001;

        /// <summary>
        /// endElement1 is what the open end of start ends at, endElement2 what the open end of
        /// end (the other end of a one-part run) ends at. nodeIdentifiedTouching is set when both
        /// ends end at panels or rooms, not junction boxes. Without automaticNodeDetection only
        /// elements connected to an end count.
        /// </summary>
        private void CalculatePanelsAndJunctions(IConnectable start, IConnectable end,
            ref Dictionary<Document, List<ElementId>> validPanelElementIds,
            ref Dictionary<Document, List<ElementId>> validRoomElementIds,
            ref Dictionary<Document, List<ElementId>> validJunctionBoxElementIds,
            out Element endElement1, out Element endElement2, bool automaticNodeDetection, out bool nodeIdentifiedTouching)
        {
            endElement1 = null;
            endElement2 = null;
            nodeIdentifiedTouching = false;

            ConnectableBase startPart = start as ConnectableBase;
            ConnectableBase endPart = end as ConnectableBase;
            if (startPart == null)
            {
                return;
            }
            if (endPart == null)
            {
                endPart = startPart;
            }

            // The run's other open end is found from all its parts, so a start part in the middle
            // of the run still gives the end on its side.
            XYZ end2 = endPart != startPart ? GetOpenEnds(endPart).FirstOrDefault() : GetOpenEnds(startPart).Skip(1).FirstOrDefault();
            ConnectableBase end1Part = GetRunParts(startPart).FirstOrDefault(x => x != endPart && GetOpenEnds(x).Count > 0) ?? startPart;
            XYZ end1 = GetOpenEnds(end1Part).FirstOrDefault(x => end2 == null || x.DistanceTo(end2) >= PointTolerance);
            startPart = end1Part;

            bool isPanel1 = false;
            bool isPanel2 = false;
            if (end1 != null)
            {
                endElement1 = FindElementAtEnd(startPart, end1, validPanelElementIds, validRoomElementIds, validJunctionBoxElementIds, automaticNodeDetection, out isPanel1);
            }
            if (end2 != null)
            {
                endElement2 = FindElementAtEnd(endPart, end2, validPanelElementIds, validRoomElementIds, validJunctionBoxElementIds, automaticNodeDetection, out isPanel2);
            }

            nodeIdentifiedTouching = endElement1 != null && endElement2 != null && isPanel1 && isPanel2;
        }

        /// <summary>
        /// The parts joined to the part, itself first, nearest first.
        /// </summary>
        private static List<ConnectableBase> GetRunParts(ConnectableBase part)
        {
            var parts = new List<ConnectableBase> { part };
            for (int i = 0; i < parts.Count; i++)
            {
                foreach (var connection in parts[i].Connections)
                {
                    foreach (ConnectableBase other in new[] { connection.Connectable1, connection.Connectable2 }.OfType<ConnectableBase>())
                    {
                        if (!parts.Contains(other))
                        {
                            parts.Add(other);
                        }
                    }
                }
            }
            return parts;
        }

        /// <summary>
        /// The connection points of a part that join no other part of the traced runs.
        /// </summary>
        private static List<XYZ> GetOpenEnds(ConnectableBase part)
        {
            var result = new List<XYZ>();
            foreach (XYZ point in part.GetConnectionPoints())
            {
                bool joined = part.Connections.Any(c => c.Point != null
                    && point.DistanceTo(new XYZ(c.Point.X, c.Point.Y, c.Point.Z)) < PointTolerance
                    && c.Connectable1 != null && c.Connectable2 != null && c.Connectable1.UniqueId != c.Connectable2.UniqueId);
                if (!joined && !result.Any(x => x.DistanceTo(point) < PointTolerance))
                {
                    result.Add(point);
                }
            }
            return result;
        }

        /// <summary>
        /// The panel or junction box connected to the end, else (with automatic detection, over
        /// all the document's equipment) the nearest one the extended end reaches within the panel
        /// tolerances, else the nearest room within the room tolerances. isPanel is false for a
        /// junction box.
        /// </summary>
        private Element FindElementAtEnd(ConnectableBase part, XYZ endPoint,
            Dictionary<Document, List<ElementId>> validPanelElementIds,
            Dictionary<Document, List<ElementId>> validRoomElementIds,
            Dictionary<Document, List<ElementId>> validJunctionBoxElementIds,
            bool automaticNodeDetection, out bool isPanel)
        {
            isPanel = false;
            List<Element> panels = GetElements(validPanelElementIds);
            List<Element> rooms = GetElements(validRoomElementIds);
            List<Element> junctionBoxes = GetElements(validJunctionBoxElementIds);
            if (automaticNodeDetection)
            {
                // Automatic detection looks at all the document's equipment, not only the nodes
                // the run's parameters name.
                Dictionary<Document, List<ElementId>> allPanelAndRoomIds = null;
                Dictionary<Document, List<ElementId>> allJunctionBoxIds = null;
                GetValidJunctionElementIdsFromRevitDocument(_document, ref allPanelAndRoomIds, ref allJunctionBoxIds);
                panels.AddRange(GetElements(allPanelAndRoomIds).Where(x => !panels.Any(y => y.UniqueId == x.UniqueId)));
                junctionBoxes.AddRange(GetElements(allJunctionBoxIds).Where(x => !junctionBoxes.Any(y => y.UniqueId == x.UniqueId)));
            }
            rooms.AddRange(panels.OfType<Autodesk.Revit.DB.Architecture.Room>().Where(x => !rooms.Any(y => y.UniqueId == x.UniqueId)));
            panels.RemoveAll(x => x is Autodesk.Revit.DB.Architecture.Room);

            // An element joined to the end by its connector.
            Connector endConnector = GetConnectorAt(part.Element, endPoint);
            if (endConnector != null && endConnector.IsConnected)
            {
                foreach (Connector other in endConnector.AllRefs)
                {
                    if (other.Owner == null || other.Owner.UniqueId == part.UniqueId)
                    {
                        continue;
                    }
                    if (panels.Any(x => x.UniqueId == other.Owner.UniqueId))
                    {
                        isPanel = true;
                        return other.Owner;
                    }
                    if (junctionBoxes.Any(x => x.UniqueId == other.Owner.UniqueId))
                    {
                        return other.Owner;
                    }
                }
            }

            if (!automaticNodeDetection || Setup.Instance == null)
            {
                return null;
            }

            XYZ direction = GetOutwardDirection(part, endPoint, endConnector);
            Element found = FindNearest(panels.Concat(junctionBoxes), endPoint, direction,
                ParseTolerance(Setup.Instance.ConduitExtendToPanelTolerance), ParseTolerance(Setup.Instance.ConduitRadiusToPanelTolerance));
            if (found != null)
            {
                isPanel = !junctionBoxes.Contains(found);
                return found;
            }

            found = FindNearest(rooms, endPoint, direction,
                ParseTolerance(Setup.Instance.ConduitExtendToRoomTolerance), ParseTolerance(Setup.Instance.ConduitRadiusToRoomTolerance));
            isPanel = found != null;
            return found;
        }

        /// <summary>
        /// The element whose bounding box, grown by radius, the segment from the end point to
        /// extend feet beyond it passes through; the one nearest the end point when several do.
        /// </summary>
        private static Element FindNearest(IEnumerable<Element> candidates, XYZ endPoint, XYZ direction, double extend, double radius)
        {
            XYZ farPoint = endPoint + direction * extend;
            Element nearest = null;
            double nearestDistance = double.MaxValue;
            foreach (Element candidate in candidates)
            {
                BoundingBoxXYZ box = candidate.get_BoundingBox(null);
                if (box == null)
                {
                    continue;
                }
                XYZ min = new XYZ(box.Min.X - radius, box.Min.Y - radius, box.Min.Z - radius);
                XYZ max = new XYZ(box.Max.X + radius, box.Max.Y + radius, box.Max.Z + radius);
                double entry;
                if (SegmentEntersBox(endPoint, farPoint, min, max, out entry) && entry < nearestDistance)
                {
                    nearest = candidate;
                    nearestDistance = entry;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Slab test of the segment p0-p1 against the box; entry is the fraction along the
        /// segment where it enters (0 when p0 is inside).
        /// </summary>
        private static bool SegmentEntersBox(XYZ p0, XYZ p1, XYZ min, XYZ max, out double entry)
        {
            double t0 = 0.0;
            double t1 = 1.0;
            double[] start = { p0.X, p0.Y, p0.Z };
            double[] delta = { p1.X - p0.X, p1.Y - p0.Y, p1.Z - p0.Z };
            double[] low = { min.X, min.Y, min.Z };
            double[] high = { max.X, max.Y, max.Z };
            entry = 0.0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(delta[i]) < 1e-12)
                {
                    if (start[i] < low[i] || start[i] > high[i])
                    {
                        return false;
                    }
                    continue;
                }
                double a = (low[i] - start[i]) / delta[i];
                double b = (high[i] - start[i]) / delta[i];
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
                if (t0 > t1)
                {
                    return false;
                }
            }
            entry = t0;
            return true;
        }

        /// <summary>
        /// The direction the run leaves through the end: the end connector's direction, else from
        /// the part's other end towards this one.
        /// </summary>
        private static XYZ GetOutwardDirection(ConnectableBase part, XYZ endPoint, Connector endConnector)
        {
            if (endConnector != null && endConnector.CoordinateSystem != null && endConnector.CoordinateSystem.BasisZ.GetLength() > 0)
            {
                return endConnector.CoordinateSystem.BasisZ.Normalize();
            }
            XYZ other = part.GetConnectionPoints().FirstOrDefault(x => x.DistanceTo(endPoint) >= PointTolerance);
            if (other == null)
            {
                return XYZ.Zero;
            }
            return (endPoint - other).Normalize();
        }

        private static Connector GetConnectorAt(Element element, XYZ point)
        {
            ConnectorManager connectorManager = null;
            if (element is MEPCurve)
            {
                connectorManager = (element as MEPCurve).ConnectorManager;
            }
            else if (element is FamilyInstance && (element as FamilyInstance).MEPModel != null)
            {
                connectorManager = (element as FamilyInstance).MEPModel.ConnectorManager;
            }
            if (connectorManager == null || connectorManager.Connectors == null)
            {
                return null;
            }
            return connectorManager.Connectors.Cast<Connector>().FirstOrDefault(c => c.ConnectorType == ConnectorType.End && c.Origin.DistanceTo(point) < PointTolerance);
        }

        private static List<Element> GetElements(Dictionary<Document, List<ElementId>> elementIds)
        {
            var result = new List<Element>();
            if (elementIds == null)
            {
                return result;
            }
            foreach (var pair in elementIds)
            {
                foreach (ElementId id in pair.Value)
                {
                    Element element = pair.Key.GetElement(id);
                    if (element != null && element.IsValidObject)
                    {
                        result.Add(element);
                    }
                }
            }
            return result;
        }

        private static double ParseTolerance(string text)
        {
            double value;
            return double.TryParse(text, out value) && value > 0 ? value : 0.0;
        }
    }
}
