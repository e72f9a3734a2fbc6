/*
 * Checks that a selection of conduits all run level, then groups them into horizontal tiers by the
 * Z of their start points, giving each tier a reference elevation and a vertical clearance taken
 * from a spacing settings file. The constructor works in a fixed order: tiers first, then the
 * largest diameter, then the bottom-reference flag, then the selection elevation, which reads that
 * flag. Tiers are ordered top to bottom. Where a lower tier sits closer to the tier above than
 * their clearance allows, its elevation is reset to a set distance below the upper tier. If any
 * conduit is sloped, the user sees a message and SelectionTiers is left null.
 */
using Calrerel.Electrical.Revit.Settings;
using Calrerel.Revit.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Conduit = Autodesk.Revit.DB.Electrical.Conduit;

namespace Calrerel.Electrical.Revit.Helpers
{
    public class ConduitSelection
    {
        public List<ConduitSelectionTier> SelectionTiers { get; set; }
        public List<Conduit> Conduits { get; set; }
        public double LargestTradeSize { get; set; }
        public bool ElevationReferencedToBottom { get; set; }
        public double Elevation { get; set; }
        public List<string> VerticalOrientationOptions
        {
            get
            {
                return new List<string>() { "Top", "Bottom" };
            }
        }

        public ConduitSelection(List<Element> selection)
        {
            Conduits = selection.Select(x => x as Conduit).ToList();
            SelectionTiers = BreakSelectionIntoTiers(selection);
            LargestTradeSize = GetLargestTradeSize(selection);
            // This must be set before GetElevation runs, because that method chooses between
            // bottom and top elevations from this flag.
            ElevationReferencedToBottom = true;
            Elevation = GetElevation(selection);
        }

        private List<ConduitSelectionTier> BreakSelectionIntoTiers(List<Element> selection)
        {
            var tiers = new List<ConduitSelectionTier>();

            // Tiering runs only when no conduit has a vertical component; otherwise a message is
            // shown and null is returned, so SelectionTiers can be null.
            if (selection.Where(x => !ConduitIsFlat(x as Conduit)).Count() == 0)
            {
                tiers = BreakLevelSelectionIntoTiers(selection);
            }
            else
            {
                MessageBox.Show("Some of the conduits in the selection are not running on a level plane. The spacing functions only work on conduits running in a flat plane", "Found conduits outside of flat plane", MessageBoxButton.OK);
                tiers = null;
            }

            return tiers;
        }

        private List<ConduitSelectionTier> BreakLevelSelectionIntoTiers(List<Element> selection)
        {
            Setup setup = Setup.Instance;
            var tiers = new List<ConduitSelectionTier>();
            var usedElements = new List<Element>();
            var conduitSelection = selection.Select(x => x as Conduit).ToList();

            // The first conduit's start point is the reference for choosing each conduit's near
            // end. Its direction crossed with world up gives the horizontal perpendicular used for
            // sorting; for a run along (1,0,0) that is (0,-1,0).
            var refCurve = (conduitSelection.FirstOrDefault().Location as LocationCurve).Curve;
            XYZ conduitRefPoint = refCurve.GetEndPoint(0);
            var direction = ConduitSelectionHelper.GetLineDirection(refCurve as Line);
            XYZ moveDirection = direction.CrossProduct(new XYZ(0, 0, 1));

            // Each conduit is keyed by whichever end lies nearer the reference point, with ties
            // taking end 0. Conduits are then sorted by that point times the perpendicular's
            // components, rounded to 6 places. The second OrderByDescending becomes the main key,
            // and because LINQ sorts are stable the X key only breaks Y ties. With (0,-1,0) the Y
            // key is -y, so conduits come out in rising y.
            var orderedList = conduitSelection.ToDictionary(x => x, x => (x.Location as LocationCurve).Curve.GetEndPoint(0).DistanceTo(conduitRefPoint) <= (x.Location as LocationCurve).Curve.GetEndPoint(1).DistanceTo(conduitRefPoint)
                ? (x.Location as LocationCurve).Curve.GetEndPoint(0) : (x.Location as LocationCurve).Curve.GetEndPoint(1))
                .OrderByDescending(x => Math.Round(x.Value.X * moveDirection.X, 6)).OrderByDescending(x => Math.Round(x.Value.Y * moveDirection.Y, 6)).Select(x => x.Key).ToList();

            // Spacing settings are loaded from the file named in Setup once, before the
            // per-conduit vertical spacing lookups below.
            ConduitSpacingHelper.LoadSpacingSettings(Setup.Instance.SpacingMatrixFileName);

            foreach (Conduit conduit in orderedList)
            {
                // Each conduit not yet claimed by an earlier tier seeds a new tier. The seed's
                // values start the sums, the extremes, the largest outside diameter and the
                // clearance.
                if (!usedElements.Contains(conduit))
                {

                    ParameterHelper.LookupParameterValueAsDouble(conduit, "Top Elevation", out var tierMaxZ);
                    ParameterHelper.LookupParameterValueAsDouble(conduit, "Bottom Elevation", out var tierMinZ);
                    ParameterHelper.LookupParameterValueAsDouble(conduit, "Outside Diameter", out var tierTradeSize);

                    var tier = new ConduitSelectionTier();
                    tier.ElementIds.Add(conduit.Id.ToString());
                    usedElements.Add(conduit);
                    // cumZ and cumMinZ sum the members' top and bottom elevations; they are later
                    // divided by the member count to get the Auto means.
                    double cumZ = tierMaxZ;
                    double cumMinZ = tierMinZ;
                    double trueMaxZ = tierMaxZ;
                    double trueMinZ = tierMinZ;

                    double maxVerticalSpacing;
                    ConduitSpacingHelper.GetVerticalSpacingValueFromSettings(setup, conduit, out maxVerticalSpacing);

                    double maxTierTradeSize = tierTradeSize;
                    double tierMaxVerticalClearance = maxVerticalSpacing;

                    foreach (Conduit _conduit in orderedList)
                    {

                        // Each other unclaimed conduit is compared with the seed, not with the
                        // growing tier.
                        if (conduit != _conduit && !usedElements.Contains(_conduit))
                        {
                            ParameterHelper.LookupParameterValueAsDouble(_conduit, "Top Elevation", out var _tierMaxZ);
                            ParameterHelper.LookupParameterValueAsDouble(_conduit, "Bottom Elevation", out var _tierMinZ);
                            ParameterHelper.LookupParameterValueAsDouble(_conduit, "Outside Diameter", out var _tierTradeSize);

                            // The tolerance is 2.5 times the seed's Diameter; with a 0.1 diameter,
                            // start points within 0.25 in Z join the tier.
                            if (ConduitsAreOnSameTier(conduit.Diameter * 2.5
                                , conduit, _conduit))
                            {

                                ConduitSpacingHelper.GetVerticalSpacingValueFromSettings(setup, _conduit, out var _maxVerticalSpacing);

                                tier.ElementIds.Add(_conduit.Id.ToString());
                                usedElements.Add(_conduit);
                                cumZ += _tierMaxZ;
                                cumMinZ += _tierMinZ;

                                if (_tierMaxZ > trueMaxZ) { trueMaxZ = _tierMaxZ; }
                                if (_tierMinZ < trueMinZ) { trueMinZ = _tierMinZ; }
                                if (_tierTradeSize > maxTierTradeSize) { maxTierTradeSize = _tierTradeSize; }
                                if (_maxVerticalSpacing > tierMaxVerticalClearance) { tierMaxVerticalClearance = _maxVerticalSpacing; }
                            }
                        }

                    }

                    // Auto picks Top only when the mean top elevation is below the mean bottom
                    // elevation; otherwise it picks Bottom. Any setting other than Auto or Top
                    // falls through to Bottom. The tier elevation is its members' highest top or
                    // lowest bottom.
                    if (setup.VerticalAlignment.Equals("Auto"))
                    {
                        var testValMax = cumZ / tier.ElementIds.Count;
                        var testValMin = cumMinZ / tier.ElementIds.Count;
                        if (testValMax < testValMin)
                        {
                            tier.ElevationReference = "Top";
                            tier.Elevation = trueMaxZ;
                        }
                        else
                        {
                            tier.ElevationReference = "Bottom";
                            tier.Elevation = trueMinZ;
                        }
                    }
                    else if (setup.VerticalAlignment.Equals("Top"))
                    {
                        tier.ElevationReference = "Top";
                        tier.Elevation = trueMaxZ;
                    }
                    else
                    {
                        tier.ElevationReference = "Bottom";
                        tier.Elevation = trueMinZ;
                    }

                    tier.MaxTradeSize = maxTierTradeSize;
                    tier.HighestElevation = trueMaxZ;
                    tier.LowestElevation = trueMinZ;
                    tier.HighestVerticalClearance = tierMaxVerticalClearance;
                    tiers.Add(tier);
                }

            }

            // Tiers get 1-based indexes from the highest elevation down; the list is not re-sorted
            // after the spacing pass below.
            tiers = tiers.OrderByDescending(x => x.Elevation).ToList();
            int index = 1;
            foreach (var t in tiers)
            {
                t.Index = index;
                index++;
            }

            // Walks adjacent pairs from the top. The gap is the upper tier's lowest point minus
            // the lower tier's highest point. If the gap is below either tier's clearance, the
            // lower tier's Elevation becomes the upper's minus the larger clearance plus half of
            // each tier's largest size, for example 10 - (0.5 + 0.1 + 0.05) = 9.35, and its
            // extremes shift by the same amount. A moved tier's new extremes feed the next pair's
            // check.
            for (int i = 0; i < tiers.Count - 1; i++)
            {
                var testSubject = tiers[i];
                var testObject = tiers[i + 1];

                var diff = testSubject.LowestElevation - testObject.HighestElevation;

                if (diff < testSubject.HighestVerticalClearance || diff < testObject.HighestVerticalClearance)
                {

                    if (testObject.HighestVerticalClearance < testSubject.HighestVerticalClearance)
                    {
                        var newZ = testSubject.Elevation - (testSubject.HighestVerticalClearance
                        + (testSubject.MaxTradeSize * 0.5) + (testObject.MaxTradeSize * 0.5));

                        var distance = testObject.Elevation - newZ;

                        testObject.Elevation = newZ;
                        testObject.HighestElevation = testObject.HighestElevation - distance;
                        testObject.LowestElevation = testObject.LowestElevation - distance;


                    }
                    else
                    {

                        var newZ = testSubject.Elevation - (testObject.HighestVerticalClearance
                        + (testSubject.MaxTradeSize * 0.5) + (testObject.MaxTradeSize * 0.5));

                        var distance = testObject.Elevation - newZ;

                        testObject.Elevation = newZ;
                        testObject.HighestElevation = testObject.HighestElevation - distance;
                        testObject.LowestElevation = testObject.LowestElevation - distance;
                    }

                }

            }
            return tiers;
        }

        /// <summary>
        /// The unit direction's Z must round to zero at 3 places, so a conduit rising 1 in 1000 (Z
        /// about 0.001) does not count as flat.
        /// </summary>
        private bool ConduitIsFlat(Conduit conduit)
        {
            var line = (conduit.Location as LocationCurve).Curve as Line;
            return Math.Round(line.Direction.Z, 3) == 0;
        }

        /// <summary>
        /// Only the start-point Z of each line is compared, strictly below the tolerance; X and Y
        /// positions play no part.
        /// </summary>
        private bool ConduitsAreOnSameTier(double acceptableDeviation, Conduit conduit1, Conduit conduit2)
        {
            var line1 = (conduit1.Location as LocationCurve).Curve as Line;
            var line2 = (conduit2.Location as LocationCurve).Curve as Line;

            if (Math.Abs(line1.GetEndPoint(0).Z - line2.GetEndPoint(0).Z) < acceptableDeviation) { return true; }

            return false;
        }

        /// <summary>
        /// This uses the Diameter property rather than the Outside Diameter parameter the tiers
        /// use, and returns 0 for an empty selection.
        /// </summary>
        private double GetLargestTradeSize(List<Element> selection)
        {
            var largest = 0.0;
            foreach (var conduit in selection)
            {
                var tradeSize = (conduit as Conduit).Diameter;
                if (tradeSize > largest) { largest = tradeSize; }
            }

            return largest;
        }

        /// <summary>
        /// With the bottom reference this returns the highest bottom elevation, starting from
        /// -100000000; with the top reference it returns the lowest top elevation, starting from
        /// 100000000. An empty selection returns the starting value.
        /// </summary>
        private double GetElevation(List<Element> selection)
        {
            var largest = ElevationReferencedToBottom ? -100000000.0 : 100000000.0;
            foreach (var conduit in selection)
            {
                if (ElevationReferencedToBottom)
                {
                    ParameterHelper.LookupParameterValueAsDouble(conduit, "Bottom Elevation", out var tradeSize);
                    if (tradeSize > largest) { largest = tradeSize; }
                }
                else
                {
                    ParameterHelper.LookupParameterValueAsDouble(conduit, "Top Elevation", out var tradeSize);
                    if (tradeSize < largest) { largest = tradeSize; }
                }

            }

            return largest;
        }
    }
}
