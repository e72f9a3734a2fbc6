/*
 * Brings the electrical schematic pane into view; that same pane handles the place, select, zoom
 * and property requests that the schematic commands post.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Schematic;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Shows the electrical schematic pane.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandShowSchematic : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Same guid as used when registering the pane at startup.
            commandData.Application.GetDockablePane(new DockablePaneId(SchematicView.DockableSchematicViewGuid)).Show();
            return Result.Succeeded;
        }
    }
}
