using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Electrical.Revit.Settings;

namespace Calrerel.Electrical.Revit.Helpers
{
    /// <summary>
    /// The routing itself: conduit ends paired, joined to each other, kicks and offsets drawn or
    /// connected, and offsets found and written onto their conduits. Lengths are in feet, angles
    /// in degrees.
    /// </summary>
    public static partial class ConduitRoutingHelper
    {
        /// <summary>
        /// Pairs the facing ends of the sets, closest first: the two nearest ends of different sets
        /// are paired, then the nearest of those left, until no set has a free end left.
        /// </summary>
        public static List<KeyValuePair<Connector, Connector>> CompareConnectorSetsAndReturnClosest(List<List<Connector>> endPointLists)
        {
            var candidates = new List<Tuple<double, Connector, Connector>>();
            for (int i = 0; i < endPointLists.Count; i++)
            {
                for (int j = i + 1; j < endPointLists.Count; j++)
                {
                    foreach (var a in endPointLists[i])
                    {
                        foreach (var b in endPointLists[j])
                        {
                            candidates.Add(Tuple.Create(a.Origin.DistanceTo(b.Origin), a, b));
                        }
                    }
                }
            }

            var pairs = new List<KeyValuePair<Connector, Connector>>();
            var used = new HashSet<Connector>();
            foreach (var candidate in candidates.OrderBy(x => x.Item1))
            {
                if (used.Contains(candidate.Item2) || used.Contains(candidate.Item3))
                {
                    continue;
                }

                used.Add(candidate.Item2);
                used.Add(candidate.Item3);
                pairs.Add(new KeyValuePair<Connector, Connector>(candidate.Item2, candidate.Item3));
            }

            return pairs;
        }

        /// <summary>
        /// The paired ends as pairs of conduits and as pairs of connectors.
        /// </summary>
        public static void GetConnectorsFromPointSet(List<KeyValuePair<Connector, Connector>> connectorPairs,
            out Dictionary<Element, Element> pairedConduits, out Dictionary<Connector, Connector> pairedConnectors)
        {
            pairedConduits = new Dictionary<Element, Element>();
            pairedConnectors = new Dictionary<Connector, Connector>();
            foreach (var pair in connectorPairs)
            {
                pairedConduits[pair.Key.Owner] = pair.Value.Owner;
                pairedConnectors[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Joins each pair of ends: an elbow where the two lines meet (both conduits trimmed or
        /// extended to it), a union where they run in line; parallel ends out of line are left.
        /// </summary>
        public static void connectConduitsToEachOther(Dictionary<Element, Element> pairedConduits,
            Dictionary<Connector, Connector> pairedConnectors, Autodesk.Revit.Creation.Document creationDocument)
        {
            foreach (var pair in pairedConnectors)
            {
                var line1 = ConduitSelectionHelper.GetLine(pair.Key.Owner as Conduit);
                var line2 = ConduitSelectionHelper.GetLine(pair.Value.Owner as Conduit);
                if (line1 == null || line2 == null)
                {
                    continue;
                }

                if (Math.Abs(line1.Direction.DotProduct(line2.Direction)) < ParallelTolerance)
                {
                    creationDocument.NewElbowFitting(pair.Key, pair.Value);
                }
                else if (DistanceToLine(pair.Value.Origin, line1) < PointTolerance)
                {
                    creationDocument.NewUnionFitting(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Connects each pair with a kick: the first conduit is trimmed or extended to the point on
        /// its line from which a straight conduit leaves at the angle and reaches the second
        /// conduit's end; elbows join the new conduit at both ends. With no angle the new conduit
        /// leaves from the first conduit's end as it is. The rise and plane follow from the two
        /// ends, so direction, rise and length do not change the result.
        /// </summary>
        public static void ConnectKick(Dictionary<Element, Element> pairedConduits, string direction, double rise, double length, double angle)
        {
            foreach (var pair in pairedConduits)
            {
                var first = pair.Key as Conduit;
                var second = pair.Value as Conduit;
                var document = first.Document;
                GetFacingConnectors(first, second, out var firstEnd, out var secondEnd);

                var outward = firstEnd.CoordinateSystem.BasisZ;
                var toSecond = secondEnd.Origin - firstEnd.Origin;
                double along = toSecond.DotProduct(outward);
                double across = (toSecond - outward * along).GetLength();
                if (across < PointTolerance)
                {
                    continue;
                }

                XYZ kickPoint = angle > 0
                    ? firstEnd.Origin + outward * (along - across / Math.Tan(angle * Math.PI / 180))
                    : firstEnd.Origin;

                using (var transaction = new Transaction(document, "Connect Kick"))
                {
                    transaction.Start();
                    MoveEnd(first, firstEnd, kickPoint);
                    var leg = CreateConduitLike(first, kickPoint, secondEnd.Origin);
                    var legEnds = ConduitSelectionHelper.GetEndConnectors(leg);
                    document.Create.NewElbowFitting(firstEnd, legEnds[0]);
                    JoinInLineOrElbow(document, legEnds[1], secondEnd);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Connects each pair of parallel conduits with an offset of two bends of the angle: the
        /// sloped conduit is centred in the gap between the ends, both conduits are trimmed or
        /// extended to its bends, and elbows join them. Direction, rise and length are not used
        /// (the dialog hides them for this command).
        /// </summary>
        public static void ConnectOffset(Dictionary<Element, Element> pairedConduits, string direction, double rise, double length, double angle, Document document)
        {
            using (var transaction = new Transaction(document, "Connect Offset"))
            {
                transaction.Start();
                foreach (var pair in pairedConduits)
                {
                    var first = pair.Key as Conduit;
                    var second = pair.Value as Conduit;
                    GetFacingConnectors(first, second, out var firstEnd, out var secondEnd);

                    var outward = firstEnd.CoordinateSystem.BasisZ;
                    var toSecond = secondEnd.Origin - firstEnd.Origin;
                    double along = toSecond.DotProduct(outward);
                    var across = toSecond - outward * along;
                    if (across.GetLength() < PointTolerance)
                    {
                        continue;
                    }

                    double run = across.GetLength() / Math.Tan(angle * Math.PI / 180);
                    if (run > along)
                    {
                        throw new InvalidOperationException(string.Format("The conduits {0} and {1} are too close together for an offset of {2}°.", first.Id, second.Id, angle));
                    }

                    var firstBend = firstEnd.Origin + outward * ((along - run) / 2);
                    var secondBend = firstBend + outward * run + across;

                    MoveEnd(first, firstEnd, firstBend);
                    MoveEnd(second, secondEnd, secondBend);
                    var leg = CreateConduitLike(first, firstBend, secondBend);
                    var legEnds = ConduitSelectionHelper.GetEndConnectors(leg);
                    document.Create.NewElbowFitting(firstEnd, legEnds[0]);
                    document.Create.NewElbowFitting(legEnds[1], secondEnd);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// The point on the conduit's line (through its end, along the draw direction) level with the
        /// bank's end point.
        /// </summary>
        public static XYZ GetAlignedEndpoint(XYZ connectorOrigin, XYZ lineEnd, XYZ drawDirection)
        {
            return connectorOrigin + drawDirection * (lineEnd - connectorOrigin).DotProduct(drawDirection);
        }

        /// <summary>
        /// Draws a kick from the conduit's end: the conduit is brought to the aligned end point, and
        /// a new conduit leaves there with an elbow, turned towards the second word of the direction
        /// ("Up - Left": left) and kicked by the angle towards the first word (up). Two of length,
        /// angle, rise (across, towards the first word) and run (along the second word) set its
        /// size; the flags say which.
        /// </summary>
        public static Conduit DrawKick(Document document, Conduit conduit, Connector connector, XYZ alignedEndpoint, XYZ drawDirection, string direction,
            bool drawByLength, bool drawByAngle, bool drawByRise, bool drawByRun, double rise, double run, double length, double angle)
        {
            var words = direction.Split('-').Select(x => x.Trim()).ToArray();
            var kickTowards = GetDirectionVector(words[0], drawDirection);
            var turnTowards = GetDirectionVector(words[1], drawDirection);

            GetLegSize(drawByLength, drawByAngle, drawByRise, drawByRun, rise, run, length, angle, out var legLength, out var legAngle);
            var legDirection = (turnTowards * Math.Cos(legAngle) + kickTowards * Math.Sin(legAngle)).Normalize();

            return DrawLeg(document, conduit, connector, alignedEndpoint, legDirection, legLength, "Draw Kick");
        }

        /// <summary>
        /// Draws an offset from the conduit's end: the conduit is brought to the aligned end point; a
        /// sloped conduit leaves there towards the direction (Up, Down, Left or Right) at the angle,
        /// and a tail as long as the sloped conduit carries on the way the conduit ran, joined by
        /// elbows. Two of length, angle, rise (across) and run (along) set the sloped conduit.
        /// Returns the tail.
        /// </summary>
        public static Conduit DrawOffset(Document document, Conduit conduit, Connector connector, XYZ alignedEndpoint, XYZ drawDirection, string direction,
            bool drawByLength, bool drawByAngle, bool drawByRise, bool drawByRun, double rise, double run, double length, double angle)
        {
            var offsetTowards = GetDirectionVector(direction.Trim(), drawDirection);
            GetLegSize(drawByLength, drawByAngle, drawByRise, drawByRun, rise, run, length, angle, out var legLength, out var legAngle);
            var legDirection = (drawDirection * Math.Cos(legAngle) + offsetTowards * Math.Sin(legAngle)).Normalize();

            using (var transaction = new Transaction(document, "Draw Offset"))
            {
                transaction.Start();
                MoveEnd(conduit, connector, alignedEndpoint);
                var legEnd = alignedEndpoint + legDirection * legLength;
                var leg = CreateConduitLike(conduit, alignedEndpoint, legEnd);
                var tail = CreateConduitLike(conduit, legEnd, legEnd + drawDirection * legLength);
                var legEnds = ConduitSelectionHelper.GetEndConnectors(leg);
                document.Create.NewElbowFitting(connector, legEnds[0]);
                document.Create.NewElbowFitting(legEnds[1], ConduitSelectionHelper.GetEndConnectors(tail)[0]);
                transaction.Commit();
                return tail;
            }
        }

        /// <summary>
        /// The offset the conduit is the sloped part of: both its ends joined by elbows to conduits
        /// that run parallel to each other and not to it. Null when it is not such a conduit.
        /// </summary>
        public static OffsetData GetOffsetData(Document document, Conduit conduit)
        {
            var line = ConduitSelectionHelper.GetLine(conduit);
            if (line == null)
            {
                return null;
            }

            var bends = new List<XYZ>();
            var tails = new List<Conduit>();
            foreach (var end in ConduitSelectionHelper.GetEndConnectors(conduit))
            {
                var elbow = end.AllRefs.Cast<Connector>().Select(x => x.Owner).OfType<FamilyInstance>()
                    .FirstOrDefault(x => (x.MEPModel as MechanicalFitting)?.PartType == PartType.Elbow);
                var tail = elbow?.MEPModel.ConnectorManager.Connectors.Cast<Connector>()
                    .SelectMany(x => x.AllRefs.Cast<Connector>())
                    .Select(x => x.Owner).OfType<Conduit>()
                    .FirstOrDefault(x => x.Id != conduit.Id);
                var tailLine = ConduitSelectionHelper.GetLine(tail);
                if (tailLine == null)
                {
                    return null;
                }

                bends.Add(ClosestPointOnLine(line, tailLine) ?? end.Origin);
                tails.Add(tail);
            }

            var tailDirection = ConduitSelectionHelper.GetLine(tails[0]).Direction;
            if (Math.Abs(tailDirection.DotProduct(ConduitSelectionHelper.GetLine(tails[1]).Direction)) < ParallelTolerance
                || Math.Abs(tailDirection.DotProduct(line.Direction)) >= ParallelTolerance)
            {
                return null;
            }

            var between = bends[1] - bends[0];
            double along = between.DotProduct(tailDirection);
            var across = between - tailDirection * along;
            double bendAngle = Math.Round(Math.Acos(Math.Min(1, Math.Abs(line.Direction.DotProduct(tailDirection)))) * 180 / Math.PI, 2);

            return new OffsetData
            {
                OffsetId = conduit.Id.ToString(),
                Rise = across.GetLength(),
                Run = Math.Abs(along),
                Length = between.GetLength(),
                BendAngle = bendAngle,
                RotationalAngle = GetRotationalAngle(along < 0 ? tailDirection.Negate() : tailDirection, across),
                BendSummary = string.Format("2 x {0}°", bendAngle),
                TailConduits = tails
            };
        }

        /// <summary>
        /// Writes the offset's measures into the parameters chosen in the setup, on the sloped
        /// conduit and, when asked, on the tails. Text parameters get lengths in the setup's
        /// formatting; number parameters get feet and, for the angle, radians.
        /// </summary>
        public static void AddOffsetPropertiesToConduitElements(Document document, OffsetData offsetData, Conduit conduit, bool writeToTails)
        {
            var setup = Setup.Instance;
            var elements = new List<Element> { conduit };
            if (writeToTails)
            {
                elements.AddRange(offsetData.TailConduits);
            }

            foreach (var element in elements)
            {
                SetOffsetParameter(element, setup.OffsetIdParameter, offsetData.OffsetId);
                SetOffsetParameter(element, setup.OffsetRiseParameter, FormatLength(setup, offsetData.Rise), offsetData.Rise);
                SetOffsetParameter(element, setup.OffsetRunParameter, FormatLength(setup, offsetData.Run), offsetData.Run);
                SetOffsetParameter(element, setup.OffsetLengthParameter, FormatLength(setup, offsetData.Length), offsetData.Length);
                SetOffsetParameter(element, setup.OffsetRotationalAngleParameter, offsetData.RotationalAngle + "°", offsetData.RotationalAngle * Math.PI / 180);
                SetOffsetParameter(element, setup.OffsetBendSummaryParameter, offsetData.BendSummary);
            }
        }

        private const double ParallelTolerance = 0.9999;

        private const double PointTolerance = 1e-6;

        private static void SetOffsetParameter(Element element, SetupParameter setupParameter, string text, double number = double.NaN)
        {
            if (setupParameter == null || string.IsNullOrEmpty(setupParameter.Name))
            {
                return;
            }

            var parameter = setupParameter.ID.Length == 36
                ? element.get_Parameter(new Guid(setupParameter.ID))
                : element.LookupParameter(setupParameter.Name);
            if (parameter == null || parameter.IsReadOnly)
            {
                return;
            }

            switch (parameter.StorageType)
            {
                case StorageType.String:
                    parameter.Set(text);
                    break;
                case StorageType.Double:
                    if (!double.IsNaN(number))
                    {
                        parameter.Set(number);
                    }

                    break;
                case StorageType.Integer:
                    if (!double.IsNaN(number))
                    {
                        parameter.Set((int)Math.Round(number));
                    }

                    break;
            }
        }

        /// <summary>
        /// A length in the setup's offset formatting: "Decimal Feet", "Decimal Inches", else
        /// feet-inch fractions to 1/16".
        /// </summary>
        private static string FormatLength(Setup setup, double feet)
        {
            switch (setup.OffsetValueFormatting)
            {
                case "Decimal Feet":
                    return Math.Round(feet, 3).ToString();
                case "Decimal Inches":
                    return Math.Round(feet * 12, 3).ToString();
                default:
                    return FormatFeetInchFraction(feet, 16);
            }
        }

        /// <summary>
        /// The angle (degrees, 0 to 360) of the offset around the run: 0 up, 90 right, 180 down,
        /// 270 left; for a vertical run it is measured from the X axis towards Y.
        /// </summary>
        private static double GetRotationalAngle(XYZ runDirection, XYZ across)
        {
            var reference = XYZ.BasisZ - runDirection * XYZ.BasisZ.DotProduct(runDirection);
            if (reference.GetLength() < PointTolerance)
            {
                reference = XYZ.BasisX;
            }

            reference = reference.Normalize();
            var right = runDirection.CrossProduct(reference).Normalize();
            double angle = Math.Atan2(across.DotProduct(right), across.DotProduct(reference)) * 180 / Math.PI;
            return Math.Round(angle < 0 ? angle + 360 : angle, 2);
        }

        /// <summary>
        /// Up and Down are along Z; Left and Right are horizontal, across the draw direction.
        /// </summary>
        private static XYZ GetDirectionVector(string word, XYZ drawDirection)
        {
            var left = XYZ.BasisZ.CrossProduct(drawDirection);
            left = left.GetLength() < PointTolerance ? XYZ.BasisY : left.Normalize();
            switch (word)
            {
                case "Up":
                    return XYZ.BasisZ;
                case "Down":
                    return XYZ.BasisZ.Negate();
                case "Left":
                    return left;
                case "Right":
                    return left.Negate();
                default:
                    throw new ArgumentException("Unknown direction: " + word);
            }
        }

        /// <summary>
        /// The leg's length and angle (radians) from the two dimensions given.
        /// </summary>
        private static void GetLegSize(bool byLength, bool byAngle, bool byRise, bool byRun, double rise, double run, double length, double angle,
            out double legLength, out double legAngle)
        {
            double radians = angle * Math.PI / 180;
            if (byAngle && byLength)
            {
                legAngle = radians;
                legLength = length;
            }
            else if (byAngle && byRise)
            {
                legAngle = radians;
                legLength = rise / Math.Sin(radians);
            }
            else if (byAngle && byRun)
            {
                legAngle = radians;
                legLength = run / Math.Cos(radians);
            }
            else if (byRise && byRun)
            {
                legAngle = Math.Atan2(rise, run);
                legLength = Math.Sqrt(rise * rise + run * run);
            }
            else if (byLength && byRise)
            {
                legAngle = Math.Asin(rise / length);
                legLength = length;
            }
            else if (byLength && byRun)
            {
                legAngle = Math.Acos(run / length);
                legLength = length;
            }
            else
            {
                throw new ArgumentException("Two of length, angle, rise and run are needed.");
            }

            if (double.IsNaN(legAngle) || double.IsNaN(legLength) || legLength <= 0)
            {
                throw new ArgumentException("The dimensions given do not make a leg.");
            }
        }

        private static Conduit DrawLeg(Document document, Conduit conduit, Connector connector, XYZ alignedEndpoint, XYZ legDirection, double legLength, string transactionName)
        {
            using (var transaction = new Transaction(document, transactionName))
            {
                transaction.Start();
                MoveEnd(conduit, connector, alignedEndpoint);
                var leg = CreateConduitLike(conduit, alignedEndpoint, alignedEndpoint + legDirection * legLength);
                document.Create.NewElbowFitting(connector, ConduitSelectionHelper.GetEndConnectors(leg)[0]);
                transaction.Commit();
                return leg;
            }
        }

        /// <summary>
        /// Moves the conduit's end (the given end connector) to the point, keeping its other end.
        /// </summary>
        private static void MoveEnd(Conduit conduit, Connector end, XYZ point)
        {
            var location = (LocationCurve)conduit.Location;
            var line = location.Curve;
            location.Curve = end.Id == 0
                ? Line.CreateBound(point, line.GetEndPoint(1))
                : Line.CreateBound(line.GetEndPoint(0), point);
        }

        /// <summary>
        /// A new conduit of the same type, level and diameter.
        /// </summary>
        private static Conduit CreateConduitLike(Conduit conduit, XYZ start, XYZ end)
        {
            var newConduit = Conduit.Create(conduit.Document, conduit.GetTypeId(), start, end, conduit.LevelId);
            newConduit.get_Parameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM).Set(conduit.Diameter);
            return newConduit;
        }

        private static void JoinInLineOrElbow(Document document, Connector a, Connector b)
        {
            var lineA = ConduitSelectionHelper.GetLine(a.Owner as Conduit);
            var lineB = ConduitSelectionHelper.GetLine(b.Owner as Conduit);
            if (Math.Abs(lineA.Direction.DotProduct(lineB.Direction)) >= ParallelTolerance)
            {
                document.Create.NewUnionFitting(a, b);
            }
            else
            {
                document.Create.NewElbowFitting(a, b);
            }
        }

        /// <summary>
        /// The end of each conduit that faces the other: the closest pair of their end connectors.
        /// </summary>
        private static void GetFacingConnectors(Conduit first, Conduit second, out Connector firstEnd, out Connector secondEnd)
        {
            var pair = ConduitSelectionHelper.GetEndConnectors(first)
                .SelectMany(a => ConduitSelectionHelper.GetEndConnectors(second).Select(b => new { a, b }))
                .OrderBy(x => x.a.Origin.DistanceTo(x.b.Origin))
                .First();
            firstEnd = pair.a;
            secondEnd = pair.b;
        }

        private static double DistanceToLine(XYZ point, Line line)
        {
            var fromOrigin = point - line.GetEndPoint(0);
            return (fromOrigin - line.Direction * fromOrigin.DotProduct(line.Direction)).GetLength();
        }

        /// <summary>
        /// The point on the (unbounded) line closest to the other line; null for parallel lines.
        /// </summary>
        private static XYZ ClosestPointOnLine(Line line, Line other)
        {
            XYZ d1 = line.Direction, d2 = other.Direction, w = line.GetEndPoint(0) - other.GetEndPoint(0);
            double b = d1.DotProduct(d2), d = d1.DotProduct(w), e = d2.DotProduct(w), denominator = 1 - b * b;
            if (denominator < 1e-9)
            {
                return null;
            }

            return line.GetEndPoint(0) + d1 * ((b * e - d) / denominator);
        }
    }
}
