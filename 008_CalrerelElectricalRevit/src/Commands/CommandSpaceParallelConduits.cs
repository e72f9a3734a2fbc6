/*
 * Spaces the conduits of one flat conduit bank so that neighbours in each tier sit at the tier's
 * elevation and at a set horizontal gap. It loads the spacing matrix, takes the preselection or
 * asks the user to pick conduits, and requires the picked conduits to form exactly one bank. After
 * an optional override dialog and an optional warning about shallow-angle fittings, it walks each
 * tier pair by pair inside one transaction. For each pair it sets both level offsets, then moves
 * the second conduit sideways along a normal to the tier's direction.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.Electrical.Revit.RevitTools;
using Calrerel.Electrical.Revit.Settings;
using Calrerel.Revit.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.Creation;
using Calrerel.Electrical.Revit.Caches;
using Calrerel.MepSystems.Logging;

namespace Calrerel.Electrical.Revit.Commands
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    class CommandSpaceParallelConduits : IExternalCommand
    {
        /// <summary>
        /// Two-level lookup loaded from the spacing settings file on each run.
        /// </summary>
        private Dictionary<string, Dictionary<string, SpacingData>> _spacingSettings;

        public Result Execute(ExternalCommandData commandData,
            ref string message, ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;
            var uiDoc = commandData.Application.ActiveUIDocument;
            var selection = uiDoc.Selection;
            IList<ElementId> selectedIds;

            var setup = Setup.Instance;
            var upVector = new XYZ(0, 0, 1);

            // `??` replaces only a null name. An empty or missing file falls through the existence
            // check to the default name.
            var spacingSettingsFile = setup.SpacingMatrixFileName ?? setup.DefaultSpacingMatrixFileName;
            if (!File.Exists(spacingSettingsFile))
            {
                spacingSettingsFile = setup.DefaultSpacingMatrixFileName;
                if (!File.Exists(spacingSettingsFile))
                {
                    // Runs when neither file exists. Execution then goes on with the default file
                    // name.
                    ConduitSpacingHelper.WriteDefaultMatrixSettings(doc);
                }
            }

            // An empty default name skips the whole command and still reports success.
            if (!string.IsNullOrEmpty(spacingSettingsFile))
            {
                _spacingSettings =
                    ConduitSpacingHelper.LoadSpacingSettings(spacingSettingsFile);

                var selectionIds = uiDoc.Selection.GetElementIds();

                if (selectionIds.Any())
                {
                    selectedIds = selectionIds.ToList();
                }
                else
                {
                    try
                    {
                        selectedIds = selection.PickObjects(
                                    ObjectType.Element, new ConduitSelectionFilter(), "Select the first set of conduits to connect")
                                    .Select(x => x.ElementId)
                                    .ToList();
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                    {
                        commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                        return Result.Cancelled;
                    }
                }

                var conduitElements = ConduitSelectionHelper.GetElementList(doc, selectedIds);
                var conduitsByBank = ConduitSelectionHelper.GetConduitBanks(conduitElements);
                List<Element> conduitList = new List<Element>();
                List<Element> conduitFittingList = new List<Element>();

                ConduitSelection selection1 = null;
                // Zero banks or more than one both stop here. Only conduits in one flat plane
                // running one way are handled.
                if (conduitsByBank.Count != 1)
                {
                    commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                    System.Windows.MessageBox.Show(
                        "Some of the conduits in the selection are not running on a level plane or running in different planes. The spacing functions only work on conduits running in the same direction on a flat plane",
                        "Found conduits outside of flat plane", System.Windows.MessageBoxButton.OK);
                    
                    return Result.Failed;
                }
                
                selection1 = new ConduitSelection(conduitsByBank[0]);

                // Null tiers are treated as a cancellation rather than a failure.
                if (selection1.SelectionTiers == null)
                {
                    commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                    return Result.Cancelled;
                }

                if (setup.ShowParallelConduitOverrideWindow)
                {
                    var spacingOverrideWindow = new SpacingOptionsWindow(selection1, uiDoc);

                    if (spacingOverrideWindow.ShowDialog() == false)
                    {
                        commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                        return Result.Cancelled;
                    }
                }

                if (setup.ShowWarningOnProblemFittings)
                {
                    // Collects the run ids of the selected conduits, so the warning covers every
                    // fitting on those runs and not only the picked elements.
                    var rootIdsFromConduitSelection = selection1.Conduits
                        .Where(x => x.RunId != null)
                        .Select(x => x.RunId)
                        .ToList();
                    var conduitElementsFromConduitSelection = doc.GetElements(
                        BuiltInCategory.OST_Conduit,
                        rootIdsFromConduitSelection,
                        true).ToList();
                    // In degrees. It is passed to the helper and shown in the message text.
                    var fittingAngleThreshold = 25;
                    ElementIdToRunIdsCache.CollectConduitAndFittingsByRunId(
                        doc, 
                        conduitElementsFromConduitSelection,
                        out conduitList,
                        out conduitFittingList);

                    if (ConduitSelectionHelper.ConduitSelectionHitsAnglesUnderThreshold(conduitFittingList, fittingAngleThreshold))
                    {
                        if (System.Windows.MessageBox.Show(
                            "Conduit fittings with less than " + fittingAngleThreshold +
                            "° in angle change and traveling in a vertical direction, are present on the selected runs." + Environment.NewLine +
                            "These fittings cause entire runs to move when a conduit is moved vertically.",
                            "Problematic Fittings Detected",
                            System.Windows.MessageBoxButton.OKCancel).Equals(System.Windows.MessageBoxResult.Cancel))
                        {
                            commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                            return Result.Cancelled;
                        }
                    }
                }

                using (Transaction t = new Transaction(doc, "Contoso Space Parallel Conduits"))
                {
                    t.Start();

                    foreach (var tier in selection1.SelectionTiers)
                    {
                        XYZ tierReferenceDirectionVector = null;
                        // Pairs consecutive conduits, so a tier with n conduits gives n-1 pairs,
                        // and a tier with zero or one conduit does nothing. Every middle conduit
                        // is first the next conduit and then the current one.
                        for (int i = 0; i < tier.ElementIds.Count - 1; i++)
                        {
                            string currentId = tier.ElementIds[i];
                            // Tier ids are held as strings and parsed to integers here.
                            Conduit current = doc.GetElement(new ElementId(Convert.ToInt32(currentId))) as Conduit;

                            string nextId = tier.ElementIds[i + 1];
                            Conduit next = doc.GetElement(new ElementId(Convert.ToInt32(nextId))) as Conduit;

                            double currentTopElevation;
                            ParameterHelper.LookupParameterValueAsDouble(current, "Top Elevation", out currentTopElevation);
                            double nextTopElevation;
                            ParameterHelper.LookupParameterValueAsDouble(next, "Top Elevation", out nextTopElevation);
                            double currentBottomElevation;
                            ParameterHelper.LookupParameterValueAsDouble(current, "Bottom Elevation", out currentBottomElevation);
                            double nextBottomElevation;
                            ParameterHelper.LookupParameterValueAsDouble(next, "Bottom Elevation", out nextBottomElevation);
                            
                            var currentOutsideDiameter = 0.0;
                            ParameterHelper.LookupParameterValueAsDouble(current, "Outside Diameter", out currentOutsideDiameter);
                            var nextOutsideDiameter = 0.0;
                            ParameterHelper.LookupParameterValueAsDouble(next, "Outside Diameter", out nextOutsideDiameter);

                            // Shifts the offset by the gap between the tier elevation and the
                            // chosen face. Example: LevelOffset 10, tier elevation 12 and bottom
                            // elevation 11.5 give an offset of 10.5, which lifts the bottom to 12.
                            // Any reference other than "Bottom" uses the top face.
                            double currentOffset = tier.ElevationReference.Equals("Bottom")
                                ? current.LevelOffset + (tier.Elevation - currentBottomElevation)
                                : current.LevelOffset + (tier.Elevation - currentTopElevation);

                            double nextOffset = tier.ElevationReference.Equals("Bottom")
                                ? next.LevelOffset + (tier.Elevation - nextBottomElevation)
                                : next.LevelOffset + (tier.Elevation - nextTopElevation);

                            current.LevelOffset = currentOffset;
                            next.LevelOffset = nextOffset;

                            var currentLine = (current.Location as LocationCurve).Curve as Line;
                            var nextLine = (next.Location as LocationCurve).Curve as Line;

                            Connector nextLineFreeConnector = ConduitSelectionHelper.GetUnusedConnector(current, next);

                            // The direction comes from the tier's first conduit only, and every
                            // pair in that tier is measured against it.
                            if (i == 0)
                            {
                                tierReferenceDirectionVector = ConduitSelectionHelper.GetLineDirection(currentLine);
                            }

                            // The cross product with straight up gives a horizontal vector
                            // perpendicular to the tier direction. The sign tests below may negate
                            // it.
                            var conduitRunDirectionNormal = tierReferenceDirectionVector.CrossProduct(upVector);
                            var connectorOrigin = nextLineFreeConnector.Origin;
                            var nextLineEndPoint0 = nextLine.GetEndPoint(0);
                            var nextLineEndPoint1 = nextLine.GetEndPoint(1);
                            
                            // Takes whichever end of the next conduit's line is closer to the
                            // connector origin. On a tie it takes end 0.
                            var nextRunConnectionPoint =
                                connectorOrigin.DistanceTo(nextLineEndPoint0) <= connectorOrigin.DistanceTo(nextLineEndPoint1)
                                    ? nextLineEndPoint0
                                    : nextLineEndPoint1;
                            var conduitVectorToConnector = connectorOrigin.Subtract(nextRunConnectionPoint);
                            // Gives the angle from the tier direction to the vector, measured
                            // around the up axis. Its sine times the horizontal length is the
                            // signed sideways distance. Example: direction (1,0,0) and vector
                            // (3,2,0) give an angle of about 0.588 and a length of about 3.606, so
                            // adjassumption is 2.
                            var angle =
                                tierReferenceDirectionVector.AngleOnPlaneTo(
                                    conduitVectorToConnector, upVector);
                            var crossedVector = new XYZ(conduitVectorToConnector.X, conduitVectorToConnector.Y, 0);
                            var adjassumption = Math.Sin(angle)*crossedVector.GetLength();

                            // In the example the normal (0,-1,0) lies π/2 from the direction. A
                            // positive distance of 2 negates it to (0,1,0), the side the vector
                            // points to. A negative distance keeps (0,-1,0). A distance of 0
                            // leaves the normal as it is.
                            if (adjassumption < 0)
                            {
                                if (conduitRunDirectionNormal.AngleOnPlaneTo(tierReferenceDirectionVector,
                                    upVector) > Math.PI)
                                {
                                    conduitRunDirectionNormal = conduitRunDirectionNormal.Negate();
                                }
                            }
                            else if (adjassumption > 0)
                            {
                                if (conduitRunDirectionNormal.AngleOnPlaneTo(tierReferenceDirectionVector,
                                    upVector) < Math.PI)
                                {
                                    conduitRunDirectionNormal = conduitRunDirectionNormal.Negate();
                                }
                            }

                            double currentHorizontalSpacing;
                            ConduitSpacingHelper.GetHorizontalSpacingValueFromSettings(setup, current, out currentHorizontalSpacing);

                            double nextHorizontalSpacing;
                            ConduitSpacingHelper.GetHorizontalSpacingValueFromSettings(setup, next, out nextHorizontalSpacing);

                            // Uses the larger of the two conduits' spacing values from the
                            // settings.
                            if (currentHorizontalSpacing >= nextHorizontalSpacing)
                            {
                                // Example: distance 2, spacing 0.25 and outside diameters 0.1 and
                                // 0.2 give 2 − (0.25 + 0.05 + 0.1) = 1.6. The next conduit moves
                                // 1.6 along the normal. A negative result moves it the opposite
                                // way.
                                var moveDistance = Math.Abs(adjassumption) -
                                                   (currentHorizontalSpacing + (currentOutsideDiameter*0.5) + (nextOutsideDiameter*0.5));
                                next.Location.Move(conduitRunDirectionNormal.Multiply(moveDistance));
                            }
                            else
                            {
                                var moveDistance = Math.Abs(adjassumption) -
                                                   (nextHorizontalSpacing + (currentOutsideDiameter*0.5) + (nextOutsideDiameter*0.5));
                                next.Location.Move(conduitRunDirectionNormal.Multiply(moveDistance));
                            }
                        }
                    }
                    // Runs only after every tier is done. An exception before this leaves the
                    // transaction uncommitted.
                    t.Commit();
                    return Result.Succeeded;
                }
            }
            else
            {
                //The spacing settings file name is empty, return without doing anything
                return Result.Succeeded;
            }
        }
    }
}
