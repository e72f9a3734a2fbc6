using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.Model;
using Calrerel.Electrical.Revit.Revit;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.MepSystems.Electrical;
using Calrerel.MepSystems.Logging;
using Calrerel.MepSystems.Model;
using Calrerel.Revit.Common;
using Calrerel.Revit.MepSystems.Model;

namespace Calrerel.Electrical.Revit.WirePull
{
    /// <summary>
    /// The pull calculation: every traced conduit run that carries wires is walked from its pull
    /// start, part by part, with the usual cable-pulling relations.
    /// Units, agreed here for the whole calculator and its results: lengths and bend radii in
    /// feet, tensions in lbs, sidewall pressures in lbs/ft, bend angles in degrees (the Total Bend
    /// parameter and the Setup maximum are degrees), diameters in inches, the safety factor as the
    /// fraction ConduitPullSettings multiplies by (Setup holds it as a percent).
    /// </summary>
    public partial class PullCalculator
    {
        public const string ResultAcceptable = "Acceptable";
        public const string ResultFailure = "Failure";
        public const string ResultInvalid = "Invalid";
        public const string ResultExceedsFill = "Exceeds Fill";
        public const string ResultJamPossible = "Jam Possible";
        public const string PartTypeStraight = "Straight";
        public const string PartTypeElbow = "Elbow";

        /// <summary>
        /// Bends below this (radians) are couplings and count as straight parts.
        /// </summary>
        private const double MinimumBendAngle = 1e-6;

        /// <summary>
        /// Traces the runs through elementIds (every run when null), calculates those that carry
        /// wires and writes the results to the run members' parameters. The results replace the
        /// project's results when every run was traced, else only the results of the runs traced.
        /// </summary>
        public void UpdateProjectFromRevitModel(List<ElementId> elementIds, bool initialize)
        {
            if (_document == null || Setup.Instance == null)
            {
                return;
            }

            List<SystemGraph> systemGraphs = SystemGraphHelper.GetSystemGraphs(_document, LogManager.Logger,
                new SystemGraphConfiguration(null, null, null, null, new WireWorksConduitConnectableFactory(ConduitHelper.Instance, null, Setup.Instance.CategoryFlexPipe)),
                elementIds);

            var newResults = new List<ConduitPullResults>();
            var writes = new List<KeyValuePair<ConduitPullResults, List<WireWorksConduitConnectable>>>();
            foreach (SystemGraph systemGraph in systemGraphs)
            {
                List<WireWorksConduitConnectable> parts = GetPartsFromStart(systemGraph);
                if (parts.Count == 0 || !parts.Any(x => x.Wires.Count > 0))
                {
                    continue;
                }

                ConduitPullResults results = CalculateRun(systemGraph, parts, CreatePullSettings(parts));
                newResults.Add(results);
                writes.Add(new KeyValuePair<ConduitPullResults, List<WireWorksConduitConnectable>>(results, parts));
            }

            var project = new ConduitPullProject();
            if (elementIds != null && _project != null)
            {
                // Runs not traced this time keep their earlier results.
                foreach (ConduitPullResults old in _project.Results)
                {
                    if (!newResults.Any(x => x.UniqueIds.Intersect(old.UniqueIds).Any()))
                    {
                        project.Results.Add(old);
                    }
                }
            }
            foreach (ConduitPullResults results in newResults)
            {
                project.Results.Add(results);
            }
            Project = project;

            WriteResultsToParameters(writes, initialize);
        }

        /// <summary>
        /// The run's parts in pull order: from the part flagged as the pull start, else in traced
        /// order. A start in the second half of the run means the run is pulled from its far end.
        /// </summary>
        internal static List<WireWorksConduitConnectable> GetPartsFromStart(SystemGraph systemGraph)
        {
            List<WireWorksConduitConnectable> parts = systemGraph.GetAllConnectables().OfType<WireWorksConduitConnectable>().ToList();
            int startIndex = parts.FindIndex(x => x.IsStart);
            if (startIndex >= 0 && startIndex > (parts.Count - 1) / 2.0)
            {
                parts.Reverse();
            }
            return parts;
        }

        /// <summary>
        /// The pull settings of a run: the wires of its start part (the first part carrying
        /// wires), the conduit's inside diameter and the Setup's allowables.
        /// </summary>
        internal static ConduitPullSettings CreatePullSettings(List<WireWorksConduitConnectable> parts)
        {
            var settings = new ConduitPullSettings();
            WireWorksConduitConnectable wirePart = parts.FirstOrDefault(x => x.IsStart && x.Wires.Count > 0) ?? parts.First(x => x.Wires.Count > 0);
            foreach (IWire wire in wirePart.Wires)
            {
                WireRecord record = WireDatabase.GetRecordByDatabaseAndID(wire.Database, wire.ID) ?? WireDatabase.GetRecordByWireData(wire.Database, wire.Material, wire.Gauge, wire.Insulation);
                if (record != null && wire.Quantity > 0)
                {
                    settings.Wires.Add(record);
                    settings.WiresQuantity.Add(wire.Quantity);
                    settings.WiresReelResistance.Add(wire.ReelTension);
                }
            }

            // Reel tensions given with the wires replace the multiplier.
            settings.UseReelResistanceMultiplier = !settings.WiresReelResistance.Any(x => x > 0);
            settings.ReelResistanceMultiplier = ParseSetupValue(Setup.Instance.ReelResistanceMultiplier, settings.ReelResistanceMultiplier);
            settings.SafetyFactor = ParseSetupValue(Setup.Instance.SafetyFactor, settings.SafetyFactor * 100.0) / 100.0;
            settings.MaximumTotalBendAngle = Setup.Instance.MaximumTotalBendAngleValue;
            settings.MaximumPullLength = Setup.Instance.MaximumPullLengthValue;

            WireWorksConduitConnectable conduitPart = parts.FirstOrDefault(x => x.Element is Autodesk.Revit.DB.Electrical.Conduit && x.DiameterInside > 0) ?? parts.FirstOrDefault(x => x.DiameterInside > 0);
            settings.ConduitInsideDiameter = conduitPart != null ? conduitPart.DiameterInside : 0.0;
            return settings;
        }

        /// <summary>
        /// One run: a row per part with its tension in and out, bend and sidewall pressure, then
        /// the run's totals, fill, jam ratio and results against the allowables.
        /// Straight: T_out = T_in + W·L·(c·f·cos θ + sin θ), θ the rise in the pull direction.
        /// Bend: T_out = T_in·e^(c·f·φ), sidewall pressure T_out / R.
        /// W wire weight per foot, c weight correction factor, f coefficient of friction, φ bend.
        /// </summary>
        internal static ConduitPullResults CalculateRun(SystemGraph systemGraph, List<WireWorksConduitConnectable> parts, ConduitPullSettings settings)
        {
            var results = new ConduitPullResults(systemGraph);
            WireWorksConduitConnectable start = parts.First();
            results.From = start.From;
            results.To = start.To;
            results.RunID = GetRunId(start);
            results.SystemDescription = start.RunDescription;
            results.WireData = start.GetParameterValue(ParameterDefinitions.WirePullDefinition.WireParameterName);
            results.PullSettings = settings.OutputText();
            results.NumWires = settings.TotalWireQuantity();
            results.WireConfiguration = settings.WireConfiguration();
            results.WireID = string.Join(";", settings.Wires.Select(x => x.ID));
            results.WireDatabase = string.Join(";", settings.Wires.Select(x => x.Database).Distinct());
            results.TotalReelResistance = settings.TotalReelResistance();
            results.AllowableTotalTension = settings.AllowableTotalTension();
            results.AllowableSidewallPressure = settings.AllowableSidewallPressure();
            results.AllowableTotalBendAngle = settings.MaximumTotalBendAngle;
            results.AllowablePullLength = settings.MaximumPullLength;
            results.AllowableFillPercent = ParseSetupValue(Setup.Instance.AllowableFill, 40.0);
            results.PartCount = parts.Count;

            double weightPerFoot = settings.TotalWeightPerFoot();
            double weightCorrection = settings.CombinedWeightCorrectionFactor();
            double tension = results.TotalReelResistance;
            results.MaxTension = tension;

            for (int i = 0; i < parts.Count; i++)
            {
                WireWorksConduitConnectable part = parts[i];
                var row = new ConduitPullResultsRow(part) { Index = i + 1, Length = part.Length, TensionStart = tension };
                double friction = part.CoefficientOfFriction;
                double bend = part.BendAngle;
                if (bend > MinimumBendAngle)
                {
                    row.Type = PartTypeElbow;
                    row.BendAngle = ToDegrees(bend);
                    row.BendRadius = part.Length / bend;
                    tension = tension * Math.Exp(weightCorrection * friction * bend);
                    row.SidewallPressure = row.BendRadius > 0 ? tension / row.BendRadius : 0.0;
                }
                else
                {
                    row.Type = PartTypeStraight;
                    double rise = part.SlopeAngle * GetPullDirection(parts, i);
                    tension = tension + weightPerFoot * part.Length * (weightCorrection * friction * Math.Cos(rise) + Math.Sin(rise));
                }
                row.TensionEnd = tension;

                results.TotalLength += part.Length;
                results.TotalBendAngle += row.BendAngle;
                results.MaxTension = Math.Max(results.MaxTension, tension);
                results.MaxSidewallPressure = Math.Max(results.MaxSidewallPressure, row.SidewallPressure);

                row.TensionStartResult = Check(row.TensionStart, results.AllowableTotalTension);
                row.TensionEndResult = Check(row.TensionEnd, results.AllowableTotalTension);
                row.SidewallPressureResult = Check(row.SidewallPressure, results.AllowableSidewallPressure);
                row.BendAngleResult = Check(results.TotalBendAngle, results.AllowableTotalBendAngle);
                row.MaxPullLengthResult = results.AllowablePullLength > 0 ? Check(results.TotalLength, results.AllowablePullLength) : ResultAcceptable;
                results.Rows.Add(row);
            }

            if (results.NumWires == 0 || settings.ConduitInsideDiameter <= 0)
            {
                results.TensionResult = ResultInvalid;
                results.SidewallPressureResult = ResultInvalid;
                results.TotalBendAngleResult = ResultInvalid;
                results.MaxPullLengthResult = ResultInvalid;
                return results;
            }

            // Fill: the wires' cross section over the conduit's. Jam: three wires side by side
            // can wedge when D/d falls between the Setup's jam ratios.
            double insideDiameter = settings.ConduitInsideDiameter;
            double wireArea = 0.0;
            for (int i = 0; i < settings.Wires.Count; i++)
            {
                wireArea += settings.WiresQuantity[i] * settings.Wires[i].Diameter * settings.Wires[i].Diameter;
            }
            results.ActualFillPercent = wireArea / (insideDiameter * insideDiameter) * 100.0;
            WireRecord largestWire = settings.WireWithLargestOutsideDiameter();
            results.JamRatio = largestWire != null && largestWire.Diameter > 0 ? insideDiameter / largestWire.Diameter : 0.0;
            bool jamPossible = results.NumWires == 3
                && results.JamRatio >= ParseSetupValue(Setup.Instance.JamRatioLow, 2.8)
                && results.JamRatio <= ParseSetupValue(Setup.Instance.JamRatioHigh, 3.2);

            // Fill and jam are reported through the tension result, as OverallResult and the
            // view filters read them.
            results.TensionResult = Check(results.MaxTension, results.AllowableTotalTension);
            if (results.TensionResult == ResultAcceptable && results.ActualFillPercent > results.AllowableFillPercent)
            {
                results.TensionResult = ResultExceedsFill;
            }
            else if (results.TensionResult == ResultAcceptable && jamPossible)
            {
                results.TensionResult = ResultJamPossible;
            }
            results.SidewallPressureResult = Check(results.MaxSidewallPressure, results.AllowableSidewallPressure);
            results.TotalBendAngleResult = Check(results.TotalBendAngle, results.AllowableTotalBendAngle);
            results.MaxPullLengthResult = results.AllowablePullLength > 0 ? Check(results.TotalLength, results.AllowablePullLength) : ResultAcceptable;
            return results;
        }

        /// <summary>
        /// Queues each run member's results (its own tension in, the run's totals) and writes
        /// them in one transaction.
        /// </summary>
        private void WriteResultsToParameters(List<KeyValuePair<ConduitPullResults, List<WireWorksConduitConnectable>>> writes, bool initialize)
        {
            if (writes.Count == 0 || _document.IsReadOnly)
            {
                return;
            }

            using (Transaction transaction = new Transaction(_document, "VALRELIO WireWorks Pull Calculations"))
            {
                var workSharingFailuresPreprocessor = WorkSharingFailuresPreprocessor.ApplyToTransaction(transaction);
                transaction.Start();
                foreach (var write in writes)
                {
                    for (int i = 0; i < write.Value.Count; i++)
                    {
                        write.Value[i].SetPullCalculationResult(write.Key.Rows[i].TensionStart, write.Key, initialize);
                    }
                }

                var updateResult = ElementParameterUpdateManager.Instance.ExecuteElementUpdates(_document, workSharingFailuresPreprocessor);
                if (updateResult.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.Failure)
                {
                    LogManager.Logger.Error("The pull calculation results could not be written to the parameters.");
                    transaction.RollBack();
                }
                else
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// +1 when the pull goes through the part from its start point to its end point, -1 the
        /// other way: the part is entered at the end nearer the previous part (or left at the end
        /// nearer the next one).
        /// </summary>
        private static double GetPullDirection(List<WireWorksConduitConnectable> parts, int index)
        {
            WireWorksConduitConnectable part = parts[index];
            if (part.ConnectionStartPoint == null || part.ConnectionEndPoint == null)
            {
                return 1.0;
            }
            if (index > 0)
            {
                WireWorksConduitConnectable previous = parts[index - 1];
                return DistanceTo(previous, part.ConnectionStartPoint) <= DistanceTo(previous, part.ConnectionEndPoint) ? 1.0 : -1.0;
            }
            if (index + 1 < parts.Count)
            {
                WireWorksConduitConnectable next = parts[index + 1];
                return DistanceTo(next, part.ConnectionEndPoint) <= DistanceTo(next, part.ConnectionStartPoint) ? 1.0 : -1.0;
            }
            return 1.0;
        }

        private static double DistanceTo(WireWorksConduitConnectable part, XYZ point)
        {
            if (part.ConnectionStartPoint == null || part.ConnectionEndPoint == null)
            {
                return double.MaxValue;
            }
            return Math.Min(point.DistanceTo(part.ConnectionStartPoint), point.DistanceTo(part.ConnectionEndPoint));
        }

        /// <summary>
        /// The first non-empty Setup run id parameter of the part.
        /// </summary>
        private static string GetRunId(WireWorksConduitConnectable part)
        {
            foreach (SetupParameter setupParameter in Setup.Instance.SelectedParametersRunId)
            {
                string value = part.GetParameterValue(setupParameter.Name);
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            return string.Empty;
        }

        private static string Check(double value, double allowable)
        {
            return value > allowable ? ResultFailure : ResultAcceptable;
        }

        internal static double ToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        /// <summary>
        /// The number in a Setup text value, else the default.
        /// </summary>
        private static double ParseSetupValue(string text, double defaultValue)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) ? value : defaultValue;
        }
    }
}
