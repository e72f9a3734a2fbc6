/*
 * Offsets a bank of conduits together. Execute takes the preselected elements, or asks the user to
 * pick conduits, then opens the routing options window seeded from the static fields, which keep
 * the last approved choices for as long as the class stays loaded. Approved values are written
 * back to those fields and handed to DrawOffsets. DrawOffsets reads the bank's conduit data, finds
 * one draw direction and one end point for the whole bank, and shifts each conduit's start point
 * so the bends nest. It leaves the drawing of each offset to ConduitRoutingHelper.DrawOffset.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.Electrical.Revit.RevitTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Posted by the conduit-tools pane's Draw Offsets button; the helper opens the transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Throwaway)]
    internal class CommandDrawOffsets : IExternalCommand
    {
        /// <summary>
        /// The four draw-by flags record which radio button of the window was checked at the last
        /// approval, and they seed the window the next time it opens.
        /// </summary>
        private static bool drawByLength;

        private static bool drawByAngle;

        private static bool drawByRise;

        private static bool drawByRun;

        /// <summary>
        /// Set on each run, unlike the static settings, which carry over between runs.
        /// </summary>
        private Document _document;

        private static double run;
        private static double rise;
        private static double length;
        /// <summary>
        /// In degrees; DrawOffsets converts it to radians.
        /// </summary>
        private static double angle;
        private static double elevation;
        /// <summary>
        /// DrawOffsets shifts start points only for "Up", "Down", "Left" and "Right"; the field
        /// stays null until a window has been approved once.
        /// </summary>
        private static string direction;
        private const string MessageBoxTitle = "VALRELIO WireWorks";

        /// <summary>
        /// Draws one offset per conduit in the bank, each starting on a common line so the offsets
        /// stay aligned.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            _document = commandData.Application.ActiveUIDocument.Document;

            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Selection sel = uidoc.Selection;
            IList<ElementId> elList;
            var selectedIds = uidoc.Selection.GetElementIds();
            // Preselected elements are used as they are; the conduit filter applies only when the
            // user has to pick.
            if (selectedIds.Any())
            {
                elList = selectedIds.ToList();
            }
            else
            {
                try
                {
                    elList = sel.PickObjects(ObjectType.Element, new ConduitSelectionFilter(), "Select the conduits to offset").Select(x => x.ElementId).ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // Cancelling the pick ends the command as Cancelled without opening the
                    // window.
                    return Result.Cancelled;
                }
            }

            // An empty list skips both the window and the drawing, and the command still returns
            // Succeeded.
            if (elList.Count > 0)
            {
                var routingWindow = new RoutingOptionsWindow(RoutingCommand.DrawOffset,
                                                             _document,
                                                             uidoc,
                                                             direction,
                                                             drawByAngle,
                                                             drawByRise,
                                                             drawByRun,
                                                             drawByLength,
                                                             rise,
                                                             run,
                                                             angle,
                                                             length,
                                                             elevation);
                routingWindow.ShowDialog();

                // Only an approved window updates the remembered settings, so cancelling keeps the
                // previous choices for next time.
                if (routingWindow.approved)
                {
                    drawByLength = routingWindow.lengthRadioButton.IsChecked.Value;
                    drawByAngle = routingWindow.angleRadioButton.IsChecked.Value;
                    drawByRise = routingWindow.riseRadioButton.IsChecked.Value;
                    drawByRun = routingWindow.runRadioButton.IsChecked.Value;
                    run = routingWindow.Run;
                    rise = routingWindow.Rise;
                    length = routingWindow.Length;
                    angle = routingWindow.Angle;
                    elevation = routingWindow.Elevation;
                    direction = routingWindow.Direction;
                }
                else
                {
                    // Views are refreshed before returning Cancelled, and nothing is drawn.
                    commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                    return Result.Cancelled;
                }

                try
                {
                    // GetElementList turns the ids into elements; any exception from it or from
                    // the drawing is shown in a message box with its details, and the command
                    // fails.
                    DrawOffsets(_document, ConduitSelectionHelper.GetElementList(_document, elList), direction,
                        drawByLength, drawByAngle, drawByRise, drawByRun, rise, run, length, angle);
                }
                catch (Exception e)
                {
                    MessageBox.Show("There was an unexpected error in the draw offsets command.\n\n" + e, MessageBoxTitle);
                    return Result.Failed;
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Draws the offsets of the bank. Each conduit's first bend sits on the bank's end line,
        /// moved back (or on) by its distance from the first conduit times the tangent of half the
        /// angle, so the bends of a bank offset together nest.
        /// </summary>
        internal static void DrawOffsets(Document document, List<Element> bank, string direction,
            bool drawByLength, bool drawByAngle, bool drawByRise, bool drawByRun, double rise, double run, double length, double angle)
        {
            // The first entry of the bank data sets the draw direction for every conduit; an empty
            // bank throws here, and Execute reports that as a failure.
            var offsetBankConduitDataList = ConduitSelectionHelper.GetOffsetBankConduitData(bank);
            var drawDirection = ConduitSelectionHelper.GetDrawDirection(offsetBankConduitDataList[0].Conduit);
            // One end point for the whole bank, found along that draw direction, so every conduit
            // aligns to the same line.
            var lineEnd = ConduitSelectionHelper.GetConduitOffsetBankEndPoint(offsetBankConduitDataList, drawDirection);
            // Degrees to radians, then halved: a 30° offset gives tan(15°) ≈ 0.268.
            double halfAngleTangent = Math.Tan(angle * Math.PI / 180 / 2);

            foreach (var offsetBankConduitData in offsetBankConduitDataList)
            {
                // Start point for this conduit, taken from its connector origin, the bank's end
                // point and the draw direction.
                XYZ alignedEndpoint = ConduitRoutingHelper.GetAlignedEndpoint(offsetBankConduitData.Connector.Origin, lineEnd, drawDirection);
                // Conduits with no reference conduit keep the aligned point unshifted.
                if (offsetBankConduitData.RefConduit != null)
                {
                    switch (direction)
                    {
                        case "Up":
                            // Up moves the start back against the draw direction by tan(angle/2)
                            // times the vertical distance to the reference conduit. At 45° and 1
                            // unit apart, that is tan(22.5°) ≈ 0.414 back; Down moves it forward
                            // by the same amount.
                            alignedEndpoint = alignedEndpoint.Subtract(drawDirection.Multiply(halfAngleTangent * offsetBankConduitData.RefConduitVerticalDistance));
                            break;
                        case "Down":
                            alignedEndpoint = alignedEndpoint.Add(drawDirection.Multiply(halfAngleTangent * offsetBankConduitData.RefConduitVerticalDistance));
                            break;
                        case "Left":
                            // Left and Right do the same with the horizontal distance; any other
                            // direction string leaves the point as aligned.
                            alignedEndpoint = alignedEndpoint.Subtract(drawDirection.Multiply(halfAngleTangent * offsetBankConduitData.RefConduitHorizontalDistance));
                            break;
                        case "Right":
                            alignedEndpoint = alignedEndpoint.Add(drawDirection.Multiply(halfAngleTangent * offsetBankConduitData.RefConduitHorizontalDistance));
                            break;
                    }
                }

                // Every conduit gets the same settings; only the conduit, its connector and its
                // start point differ between calls.
                ConduitRoutingHelper.DrawOffset(document,
                        offsetBankConduitData.Conduit,
                        offsetBankConduitData.Connector,
                        alignedEndpoint,
                        drawDirection,
                        direction,
                        drawByLength,
                        drawByAngle,
                        drawByRise,
                        drawByRun,
                        rise,
                        run,
                        length,
                        angle);
            }
        }
    }
}
