/*
 * Connects pairs of selected conduits with an offset. It follows the same steps as the kick
 * connection: it takes the selection or a pick, shows the routing dialog seeded from static
 * fields, and then pairs closest connectors through the helper chain. If the kept angle is zero,
 * it is first filled from the configured default offset angle. The pairing and offset routing run
 * inside a try block, so any exception there is shown to the user and the command reports Failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.Electrical.Revit.RevitTools;

namespace Calrerel.Electrical.Revit.Commands
{
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Throwaway)]
    internal class CommandConnectOffset : IExternalCommand
    {
        /// <summary>
        /// Used as the caption of the error message box.
        /// </summary>
        private const String MessageBoxTitle = "VALRELIO WireWorks";

        private Document _document;

        private static double length;

        private static double elevation;

        private static double distance; //Rise

        private static double angle;

        /// <summary>
        /// The static values persist between runs in the same session and seed the dialog each
        /// time.
        /// </summary>
        private static string direction;

        Result IExternalCommand.Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            _document = commandData.Application.ActiveUIDocument.Document;

            Dictionary<Element, Element> conduitConnectorList;
            Dictionary<Connector, Connector> connectorList;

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
                    // A cancelled pick returns at once, so the dialog is never shown.
                    return Autodesk.Revit.UI.Result.Cancelled;
                }
            }

            // Angle is zero on the first run in a session, and also after an approved zero. Either
            // way the configured default replaces it.
            if (angle == 0)
            {
                // double.Parse uses the current culture, so a setting of "45" gives 45.0.
                // Non-numeric text throws FormatException here, outside the try block below.
                angle = double.Parse(Settings.Setup.Instance.DefaultOffsetAngle);
            }

            // Here the flag in the position where the draw-kicks command passes its by-angle
            // choice is true, whereas the kick connection passes false.
            var routingWindow = new RoutingOptionsWindow(RoutingCommand.ConnectOffset,
                                                         _document,
                                                         uidoc,
                                                         direction,
                                                         true,
                                                         false,
                                                         false,
                                                         false,
                                                         distance,
                                                         0,
                                                         angle,
                                                         length,
                                                         elevation);
            routingWindow.ShowDialog();
            if (routingWindow.approved)
            {
                distance = routingWindow.Rise;
                angle = routingWindow.Angle;
                length = routingWindow.Length;
                elevation = routingWindow.Elevation;
                direction = routingWindow.Direction;
            }
            else
            {
                commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                return Autodesk.Revit.UI.Result.Cancelled;
            }
            // Concatenating the exception calls its ToString, so the message shows the type, the
            // message and the stack trace.
            try
            {
                ConduitRoutingHelper.GetConnectorsFromPointSet(
                    ConduitRoutingHelper.CompareConnectorSetsAndReturnClosest(
                        ConduitSelectionHelper.GetEndPointLists(
                            ConduitSelectionHelper.GetConduitSets(
                                ConduitSelectionHelper.GetElementList(_document,
                                    elList)))),
                                    out conduitConnectorList,
                                    out connectorList);

                // Unlike the kick connection, the offset routine also receives the document.
                ConduitRoutingHelper.ConnectOffset(conduitConnectorList,
                                             direction,
                                             distance,
                                             length,
                                             angle,
                                             _document);
                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception e)
            {
                MessageBox.Show("There was an unexpected error in the connect offsets command.\n\n" + e, MessageBoxTitle);
                return Autodesk.Revit.UI.Result.Failed;
            }
        }
    }
}
