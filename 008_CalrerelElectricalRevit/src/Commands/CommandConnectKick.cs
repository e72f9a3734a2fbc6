/*
 * Connects pairs of selected conduits with a kick. The conduit ids come from the current selection
 * or, if nothing is selected, from an interactive pick. A routing options dialog is then seeded
 * with the values kept in static fields from the last approved run, and approved values are
 * written back so the next run in the same session starts from them. The ids then pass through a
 * chain of selection and routing helpers that pairs the closest connectors, and the paired
 * conduits go to the kick routine. Cancelling the pick or the dialog returns Cancelled before any
 * helper runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.Electrical.Revit.Helpers;
using Calrerel.Electrical.Revit.RevitTools;

namespace Calrerel.Electrical.Revit.Commands
{

    /// <summary>
    /// With manual transaction mode Revit opens no transaction around Execute, so any model edits
    /// made by the helper calls need transactions of their own.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Throwaway)]
    internal class CommandConnectKick : IExternalCommand
    {
        private static bool drawByLength;

        private static bool drawByAngle;

        private static bool drawByRise;

        private static bool drawByRun;

        /// <summary>
        /// Reassigned at the start of every Execute, so it always refers to the document active for
        /// this run.
        /// </summary>
        private Document _document;

        private static double run;

        private static double length;

        private static double elevation;

        /// <summary>
        /// The static values outlive a single run and prefill the dialog the next time the command
        /// is started in the same session. On the first run they hold their defaults: zeros and a
        /// null direction.
        /// </summary>
        private static double distance; //Rise

        private static double angle;

        private static string direction;

        Result IExternalCommand.Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            _document = commandData.Application.ActiveUIDocument.Document;

            Dictionary<Element, Element> conduitConnectorList;
            Dictionary<Connector, Connector> connectorList;

            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Selection sel = uidoc.Selection;
            IList<ElementId> elList;
            // A non-empty preselection is taken as is, which skips the pick prompt and its conduit
            // filter.
            var selectedIds = uidoc.Selection.GetElementIds();
            if (selectedIds.Any())
            {
                elList = selectedIds.ToList();
            }
            else
            {
                try
                {
                    // Pressing Escape during the pick makes PickObjects throw
                    // OperationCanceledException, which is caught below.
                    elList = sel.PickObjects(ObjectType.Element, new ConduitSelectionFilter(), "Select the conduits to connect").Select(x => x.ElementId).ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                    return Autodesk.Revit.UI.Result.Cancelled;
                }

            }

            // The dialog is seeded from the static fields, and zero is passed in the position
            // where the draw-kicks command passes its run value.
            var routingWindow = new RoutingOptionsWindow(RoutingCommand.ConnectKick,
                                                         _document,
                                                         uidoc,
                                                         direction,
                                                         false,
                                                         false,
                                                         false,
                                                         false,
                                                         distance,
                                                         0,
                                                         angle,
                                                         length,
                                                         elevation);
            routingWindow.ShowDialog();
            // Values are stored only on approval, so a cancelled dialog leaves the previous run's
            // settings for next time.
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

            // Read inside out: ids become elements, then conduit sets, then end point lists, then
            // the closest connector pairing, which fills a conduit-to-conduit map and a
            // connector-to-connector map.
            ConduitRoutingHelper.GetConnectorsFromPointSet(
                ConduitRoutingHelper.CompareConnectorSetsAndReturnClosest(
                    ConduitSelectionHelper.GetEndPointLists(
                        ConduitSelectionHelper.GetConduitSets(
                            ConduitSelectionHelper.GetElementList(_document,
                                elList)))),
                                out conduitConnectorList,
                                out connectorList);

            // The stored rise is passed as the distance, and elevation is not passed. Exceptions
            // from here are not caught in this method.
            ConduitRoutingHelper.ConnectKick(conduitConnectorList,
                                         direction,
                                         distance,
                                         length,
                                         angle);

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
