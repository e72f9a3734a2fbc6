/*
 * Asks the registered schematic pane to reload its feeder schedule from the model, and does
 * nothing when no schematic pane is held.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Schematic;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Builds the document's schematic again from the model (posted by the schematic pane).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSchematicLoadFeederSchedule : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The field is typed as the pane interface, so it must be cast; it is null when the
            // schematic pane failed to register.
            SchematicView schematicView = ElectricalApplication._DockableSchematic as SchematicView;
            if (schematicView != null)
            {
                schematicView.RequestLoadFeederSchedule(commandData.Application);
            }
            return Result.Succeeded;
        }
    }
}
