/*
 * Places one vertical conduit stub. Execute opens the routing options window seeded with the last
 * approved length, elevation, direction and type name, which are kept in static fields. It stores
 * the approved values back, asks for a point, and passes everything to PlaceVerticalConduit. That
 * method creates the conduit in its own transaction and fills the run-id parameters.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.RevitTools;
using Calrerel.Electrical.Revit.Settings;
using System;
using System.Linq;
using System.Windows;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Posted by the conduit-tools pane's Place Vertical Conduit button: places a vertical stub of
    /// the chosen conduit type at a picked point, in its own transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    internal class CommandPlaceVerticalConduit : IExternalCommand
    {
        private static double length;
        private static double elevation;
        private static string direction;
        private static string conduitTypeName;
        /// <summary>
        /// Read from the window after each approval but, unlike the fields above, never passed back
        /// into it.
        /// </summary>
        private static string conduitRunId;
        private const string MessageBoxTitle = "VALRELIO WireWorks";

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var uidoc = commandData.Application.ActiveUIDocument;
            var document = uidoc.Document;

            // The four draw-by flags are false and rise, run and angle are NaN; this command uses
            // only length, elevation, direction and type name.
            var routingWindow = new RoutingOptionsWindow(RoutingCommand.PlaceVerticalStub,
                                                         document,
                                                         uidoc,
                                                         direction,
                                                         false,
                                                         false,
                                                         false,
                                                         false,
                                                         double.NaN,
                                                         double.NaN,
                                                         double.NaN,
                                                         length,
                                                         elevation,
                                                         conduitTypeName);
            routingWindow.ShowDialog();
            // Cancelling refreshes the views and keeps the remembered values unchanged.
            if (!routingWindow.approved)
            {
                uidoc.UpdateAllOpenViews();
                return Result.Cancelled;
            }

            length = routingWindow.Length;
            elevation = routingWindow.Elevation;
            direction = routingWindow.Direction;
            conduitTypeName = routingWindow.ConduitTypeName;
            conduitRunId = routingWindow.ConduitRunId;

            XYZ point;
            try
            {
                point = uidoc.Selection.PickPoint("Pick the point for the vertical conduit");
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Cancelling the point pick ends the command as Cancelled, though the approved
                // values are already remembered.
                return Result.Cancelled;
            }

            try
            {
                // Errors, including an unknown conduit type name, reach the user as a message box
                // with the exception text.
                PlaceVerticalConduit(document, point, conduitTypeName, conduitRunId, direction, length, elevation);
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                MessageBox.Show("There was an unexpected error in the place vertical conduit command.\n\n" + e, MessageBoxTitle);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Places the stub: it starts at the elevation above the active view's level (else the lowest
        /// level) at the point's plan position and runs up or down by the length. A run id is written
        /// into the run-id parameters chosen in the setup.
        /// </summary>
        internal static Conduit PlaceVerticalConduit(Document document, XYZ point, string typeName, string runId, string direction, double length, double elevation)
        {
            // Takes the first conduit type whose name matches exactly; if none matches, an
            // ArgumentException is thrown.
            var conduitType = new FilteredElementCollector(document).OfClass(typeof(ConduitType)).FirstOrDefault(x => x.Name == typeName);
            if (conduitType == null)
            {
                throw new ArgumentException("There is no conduit type named " + typeName + ".");
            }

            // Views without a generating level, such as 3D views, fall back to the lowest level; a
            // document with no levels gives a base of 0 and an invalid level id.
            var level = document.ActiveView?.GenLevel
                ?? new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>().OrderBy(x => x.Elevation).FirstOrDefault();
            var start = new XYZ(point.X, point.Y, (level?.Elevation ?? 0) + elevation);
            // With the level at 10, an elevation of 3 and a length of 4 (Revit internal units),
            // the start Z is 13; "Down" ends at 9, and any other direction ends at 17.
            var end = start + XYZ.BasisZ * (direction == "Down" ? -length : length);

            using (var transaction = new Transaction(document, "Place Vertical Conduit"))
            {
                transaction.Start();
                var conduit = Conduit.Create(document, conduitType.Id, start, end, level?.Id ?? ElementId.InvalidElementId);
                if (!string.IsNullOrEmpty(runId))
                {
                    // Each run-id parameter chosen in the setup is tried on the new conduit.
                    foreach (var setupParameter in Setup.Instance.SelectedParametersRunId)
                    {
                        // A 36-character ID is read as a GUID string and looked up as a shared
                        // parameter; any other ID is found by the setup entry's name.
                        var parameter = setupParameter.ID.Length == 36
                            ? conduit.get_Parameter(new Guid(setupParameter.ID))
                            : conduit.LookupParameter(setupParameter.Name);
                        // Missing, read-only or non-text parameters are skipped without error.
                        if (parameter != null && !parameter.IsReadOnly && parameter.StorageType == StorageType.String)
                        {
                            parameter.Set(runId);
                        }
                    }
                }

                // If anything throws before Commit, disposing the started transaction rolls the
                // new conduit back.
                transaction.Commit();
                return conduit;
            }
        }
    }
}
