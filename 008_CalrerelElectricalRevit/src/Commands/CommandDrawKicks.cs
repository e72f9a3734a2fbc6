/*
 * Draws a kick from the end of each selected conduit in a bank. The conduit ids come from the
 * selection or a pick, and the routing dialog, seeded from static fields, also returns which
 * quantity drives the geometry: angle, rise, run or length. Approved values are kept for the next
 * run. The conduits are turned into offset-bank data, a draw direction is taken from the first
 * conduit, and a shared bank end point is computed. Each conduit's target point is aligned to that
 * end point, shifted by its reference-conduit distances according to the direction text, and
 * passed to DrawKick. Any error during drawing is shown in a message box and returns Failed.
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
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Throwaway)]
    internal class CommandDrawKicks : IExternalCommand
    {
        private static bool drawByLength;

        private static bool drawByAngle;

        private static bool drawByRise;

        private static bool drawByRun;

        private Document _document;

        private static double run;
        private static double rise;
        private static double length;
        private static double angle;
        private static double elevation;
        /// <summary>
        /// Holds text from the dialog, and the loop below tests it by substring. Parts before " - "
        /// and after "- " pick separate shifts.
        /// </summary>
        private static string direction;
        private const string MessageBoxTitle = "VALRELIO WireWorks";

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            _document = commandData.Application.ActiveUIDocument.Document;

            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Selection sel = uidoc.Selection;
            IList<ElementId> elList;
            var selectedIds = uidoc.Selection.GetElementIds();
            if (selectedIds.Any())
            {
                elList = selectedIds.ToList();
            }
            else
            {
                try
                {
                    elList = sel.PickObjects(ObjectType.Element, new ConduitSelectionFilter(), "Select the conduits to connect").Select(x => x.ElementId).ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    return Autodesk.Revit.UI.Result.Cancelled;
                }
            }

            // An empty id list skips the dialog and the drawing but still reports Succeeded.
            if (elList.Count > 0)
            {
                var routingWindow = new RoutingOptionsWindow(RoutingCommand.DrawKick,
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

                if (routingWindow.approved)
                {
                    // IsChecked is a nullable bool, so .Value throws InvalidOperationException if
                    // a radio button reports null.
                    drawByLength = routingWindow.lengthRadioButton.IsChecked.Value;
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
                    commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                    return Autodesk.Revit.UI.Result.Cancelled;
                }
                try
                {
                    // Halves the dialog angle and converts it to radians. For example, 30° becomes
                    // 15°, which is about 0.2618 rad, and its tangent is about 0.268.
                    double angleInRad = angle * Math.PI / 180 / 2;
                    // Index 0 is read below, so an empty data list throws
                    // ArgumentOutOfRangeException, which the catch turns into a message box and
                    // Failed.
                    var offsetBankConduitDataList = ConduitSelectionHelper.GetOffsetBankConduitData(ConduitSelectionHelper.GetElementList(_document, elList));

                    // A single draw direction, taken from the first conduit, is used for the whole
                    // bank.
                    var drawDirection = ConduitSelectionHelper.GetDrawDirection(offsetBankConduitDataList[0].Conduit);
                    var lineEnd = ConduitSelectionHelper.GetConduitOffsetBankEndPoint(offsetBankConduitDataList, drawDirection);

                    for (int i = 0; i < offsetBankConduitDataList.Count; i++)
                    {
                        var offsetBankConduitData = offsetBankConduitDataList[i];
                        // Each conduit's target point is worked out from its connector origin, the
                        // shared bank end point and the draw direction.
                        XYZ alignedEndpoint = ConduitRoutingHelper.GetAlignedEndpoint(offsetBankConduitData.Connector.Origin, lineEnd, drawDirection);

                        // Conduits without a reference conduit keep the aligned point unchanged.
                        if (offsetBankConduitData.RefConduit != null)
                        {
                            // Each shift moves along this conduit's own DrawDirection, not the
                            // bank direction. Because each test pair is an if/else, the first part
                            // of the text gives at most one vertical and one horizontal shift, and
                            // so does the second part.
                            if (direction.Contains("Up -"))
                            {
                                var reference1 = Math.Tan(angleInRad) * offsetBankConduitData.RefConduitVerticalDistance; //This is to offset up

                                // "Up -" moves the point back by tan(half angle) times the
                                // vertical distance. With a 30° angle and 1 ft of vertical
                                // distance, that is about 0.268 ft against the draw direction.
                                // "Down -" moves it forward by the same amount.
                                alignedEndpoint = alignedEndpoint.Subtract(offsetBankConduitData.DrawDirection.Multiply(reference1));
                            }
                            else if (direction.Contains("Down -"))
                            {
                                var reference1 = Math.Tan(angleInRad) * offsetBankConduitData.RefConduitVerticalDistance; //This is to offset down
                                alignedEndpoint = alignedEndpoint.Add(offsetBankConduitData.DrawDirection.Multiply(reference1));
                            }

                            // Horizontal shifts in the first part use the full horizontal
                            // distance, with no angle factor.
                            if (direction.Contains("Left -"))
                            {
                                alignedEndpoint = alignedEndpoint.Subtract(offsetBankConduitData.DrawDirection.Multiply(offsetBankConduitData.RefConduitHorizontalDistance));
                            }
                            else if (direction.Contains("Right - "))
                            {
                                alignedEndpoint = alignedEndpoint.Add(offsetBankConduitData.DrawDirection.Multiply(offsetBankConduitData.RefConduitHorizontalDistance));
                            }

                            // In the second part, vertical shifts use the full vertical distance,
                            // not the tangent-scaled one.
                            if (direction.Contains("- Up"))
                            {
                                alignedEndpoint = alignedEndpoint.Subtract(offsetBankConduitData.DrawDirection.Multiply(offsetBankConduitData.RefConduitVerticalDistance));
                            }
                            else if (direction.Contains("- Down"))
                            {
                                alignedEndpoint = alignedEndpoint.Add(offsetBankConduitData.DrawDirection.Multiply(offsetBankConduitData.RefConduitVerticalDistance));
                            }
                            if (direction.Contains("- Left"))
                            {
                                alignedEndpoint = alignedEndpoint.Subtract(offsetBankConduitData.DrawDirection.Multiply(offsetBankConduitData.RefConduitHorizontalDistance));
                            }
                            else if (direction.Contains("- Right"))
                            {
                                alignedEndpoint = alignedEndpoint.Add(offsetBankConduitData.DrawDirection.Multiply(offsetBankConduitData.RefConduitHorizontalDistance));
                            }
                        }

                        // Called once per conduit with the bank-wide draw direction and the same
                        // dialog values, so only the conduit, its connector and the end point
                        // differ between calls.
                        ConduitRoutingHelper.DrawKick(_document,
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
                catch (Exception e)
                {
                    // The exception text, including its stack trace, is shown, and Failed is
                    // returned for the whole command even if earlier conduits were already
                    // processed.
                    MessageBox.Show("There was an unexpected error in the draw offsets command.\n\n" + e, MessageBoxTitle);
                    return Autodesk.Revit.UI.Result.Failed;
                }
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
