using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace Calrerel.Electrical.Revit.Helpers
{
    /// <summary>
    /// Reads a conduit selection for the routing commands: the elements, the sets of conduits that
    /// face each other, their facing ends, flat banks, draw directions and free connectors.
    /// </summary>
    public static class ConduitSelectionHelper
    {
        /// <summary>
        /// Directions whose dot product is at least this are taken as parallel.
        /// </summary>
        private const double ParallelTolerance = 0.9999;

        /// <summary>
        /// The elements of the ids, in the same order; ids of deleted elements are left out.
        /// </summary>
        public static List<Element> GetElementList(Document document, IList<ElementId> elementIds)
        {
            return elementIds.Select(document.GetElement).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Splits the conduits of the selection into sets: conduits running the same way (either
        /// sense) whose extents along that way overlap form one set. Two banks that meet at a corner,
        /// or two parallel banks one after the other, give two sets.
        /// </summary>
        public static List<List<Element>> GetConduitSets(List<Element> elements)
        {
            var sets = new List<List<Element>>();
            var conduits = elements.OfType<Conduit>().Where(x => GetLine(x) != null).ToList();

            var directionGroups = new List<List<Conduit>>();
            foreach (var conduit in conduits)
            {
                var direction = GetLine(conduit).Direction;
                var group = directionGroups.FirstOrDefault(g => Math.Abs(GetLine(g[0]).Direction.DotProduct(direction)) >= ParallelTolerance);
                if (group == null)
                {
                    group = new List<Conduit>();
                    directionGroups.Add(group);
                }

                group.Add(conduit);
            }

            foreach (var group in directionGroups)
            {
                var axis = GetLine(group[0]).Direction;
                // Extent of each conduit along the group's direction, ordered by its start.
                var extents = group.Select(x =>
                    {
                        var line = GetLine(x);
                        double a = line.GetEndPoint(0).DotProduct(axis), b = line.GetEndPoint(1).DotProduct(axis);
                        return new { Conduit = x, Min = Math.Min(a, b), Max = Math.Max(a, b) };
                    })
                    .OrderBy(x => x.Min)
                    .ToList();

                List<Element> current = null;
                double currentMax = double.MinValue;
                foreach (var extent in extents)
                {
                    if (current == null || extent.Min > currentMax)
                    {
                        current = new List<Element>();
                        sets.Add(current);
                        currentMax = extent.Max;
                    }
                    else
                    {
                        currentMax = Math.Max(currentMax, extent.Max);
                    }

                    current.Add(extent.Conduit);
                }
            }

            return sets;
        }

        /// <summary>
        /// For each set, the end connector of each conduit that faces the other sets: of the ends
        /// not yet connected, the one nearest the middle of the other sets' conduits.
        /// </summary>
        public static List<List<Connector>> GetEndPointLists(List<List<Element>> conduitSets)
        {
            var endPointLists = new List<List<Connector>>();
            for (int i = 0; i < conduitSets.Count; i++)
            {
                var others = conduitSets.Where((x, j) => j != i).SelectMany(x => x).Select(x => GetLine(x as Conduit).Evaluate(0.5, true)).ToList();
                XYZ target = others.Any() ? others.Aggregate(XYZ.Zero, (s, p) => s + p) / others.Count : null;

                var ends = new List<Connector>();
                foreach (Conduit conduit in conduitSets[i])
                {
                    var candidates = GetEndConnectors(conduit).Where(x => !x.IsConnected).ToList();
                    if (!candidates.Any())
                    {
                        continue;
                    }

                    ends.Add(target == null ? candidates.Last() : candidates.OrderBy(x => x.Origin.DistanceTo(target)).First());
                }

                endPointLists.Add(ends);
            }

            return endPointLists;
        }

        /// <summary>
        /// Splits the conduits of the selection into banks: flat conduits running the same way (either
        /// sense), at any height. A sloped conduit makes a bank of its own.
        /// </summary>
        public static List<List<Element>> GetConduitBanks(List<Element> elements)
        {
            var banks = new List<List<Element>>();
            foreach (var conduit in elements.OfType<Conduit>())
            {
                var line = GetLine(conduit);
                bool isFlat = Math.Round(line.Direction.Z, 3) == 0;
                var bank = isFlat
                    ? banks.FirstOrDefault(b => Math.Round(GetLine(b[0] as Conduit).Direction.Z, 3) == 0
                                               && Math.Abs(GetLine(b[0] as Conduit).Direction.DotProduct(line.Direction)) >= ParallelTolerance)
                    : null;
                if (bank == null)
                {
                    bank = new List<Element>();
                    banks.Add(bank);
                }

                bank.Add(conduit);
            }

            return banks;
        }

        /// <summary>
        /// The data the bank commands need for each conduit: the free end to draw from (the one
        /// pointing the way of the first conduit's draw direction), its direction, and its distances
        /// from the first conduit (the reference): horizontal to the left of the draw direction and
        /// vertical upwards, both signed.
        /// </summary>
        public static List<OffsetBankConduitData> GetOffsetBankConduitData(List<Element> elements)
        {
            var result = new List<OffsetBankConduitData>();
            var conduits = elements.OfType<Conduit>().ToList();
            if (!conduits.Any())
            {
                return result;
            }

            var refConduit = conduits[0];
            var drawDirection = GetDrawDirection(refConduit);
            var refConnector = GetEndConnectors(refConduit).OrderByDescending(x => x.CoordinateSystem.BasisZ.DotProduct(drawDirection)).First();
            var left = XYZ.BasisZ.CrossProduct(drawDirection);
            left = left.IsZeroLength() ? XYZ.BasisY : left.Normalize();

            foreach (var conduit in conduits)
            {
                var connector = GetEndConnectors(conduit).OrderByDescending(x => x.CoordinateSystem.BasisZ.DotProduct(drawDirection)).First();
                var data = new OffsetBankConduitData
                {
                    Conduit = conduit,
                    Connector = connector,
                    EndPoint = connector.Origin,
                    DrawDirection = connector.CoordinateSystem.BasisZ
                };

                if (conduit != refConduit)
                {
                    var fromReference = connector.Origin - refConnector.Origin;
                    data.RefConduit = refConduit;
                    data.RefConduitHorizontalDistance = fromReference.DotProduct(left);
                    data.RefConduitVerticalDistance = fromReference.Z;
                }

                result.Add(data);
            }

            return result;
        }

        /// <summary>
        /// The way to draw on from the conduit: out of its free end; with both ends free, from its
        /// start to its end.
        /// </summary>
        public static XYZ GetDrawDirection(Conduit conduit)
        {
            var ends = GetEndConnectors(conduit);
            var free = ends.Where(x => !x.IsConnected).ToList();
            var end = free.Count == 1 ? free[0] : ends.Last();
            return end.CoordinateSystem.BasisZ.Normalize();
        }

        /// <summary>
        /// The end point of the bank furthest along the draw direction; the bank's new work starts
        /// on the plane through it.
        /// </summary>
        public static XYZ GetConduitOffsetBankEndPoint(List<OffsetBankConduitData> bankData, XYZ drawDirection)
        {
            return bankData.OrderByDescending(x => x.EndPoint.DotProduct(drawDirection)).First().EndPoint;
        }

        /// <summary>
        /// The free end connector of the current conduit, from which the spacing command measures
        /// across to the next conduit; with both ends free (or none), the end nearest the middle of
        /// the next conduit.
        /// </summary>
        public static Connector GetUnusedConnector(Conduit current, Conduit next)
        {
            var ends = GetEndConnectors(current);
            var free = ends.Where(x => !x.IsConnected).ToList();
            if (free.Count == 1)
            {
                return free[0];
            }

            var nextMiddle = GetLine(next).Evaluate(0.5, true);
            return ends.OrderBy(x => x.Origin.DistanceTo(nextMiddle)).First();
        }

        /// <summary>
        /// The unit direction of the line, from its start to its end.
        /// </summary>
        public static XYZ GetLineDirection(Line line)
        {
            return (line.GetEndPoint(1) - line.GetEndPoint(0)).Normalize();
        }

        /// <summary>
        /// True when one of the fittings turns by less than the threshold (degrees) and one of its
        /// ends points up or down: moving such a run vertically drags the whole run along.
        /// </summary>
        public static bool ConduitSelectionHitsAnglesUnderThreshold(List<Element> fittings, int thresholdDegrees)
        {
            foreach (var fitting in fittings.OfType<FamilyInstance>())
            {
                var connectors = fitting.MEPModel?.ConnectorManager?.Connectors.Cast<Connector>().ToList();
                if (connectors == null || connectors.Count != 2)
                {
                    continue;
                }

                XYZ a = connectors[0].CoordinateSystem.BasisZ, b = connectors[1].CoordinateSystem.BasisZ;
                // The connectors point out of the fitting, so a straight fitting has them opposite.
                double turnDegrees = (Math.PI - a.AngleTo(b)) * 180 / Math.PI;
                bool isVertical = Math.Abs(Math.Round(a.Z, 3)) > 0 || Math.Abs(Math.Round(b.Z, 3)) > 0;
                if (turnDegrees > 1e-6 && turnDegrees < thresholdDegrees && isVertical)
                {
                    return true;
                }
            }

            return false;
        }

        internal static Line GetLine(Conduit conduit)
        {
            return (conduit?.Location as LocationCurve)?.Curve as Line;
        }

        /// <summary>
        /// The conduit's two end connectors, start first.
        /// </summary>
        internal static List<Connector> GetEndConnectors(MEPCurve curve)
        {
            return curve.ConnectorManager.Connectors.Cast<Connector>()
                .Where(x => x.ConnectorType == ConnectorType.End)
                .OrderBy(x => x.Id)
                .ToList();
        }
    }
}
