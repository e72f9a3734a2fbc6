using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Schematic;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Updates the schematic after a node or feeder was edited in it (posted by the schematic pane).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSchematicPropertyChanged : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SchematicView schematicView = ElectricalApplication._DockableSchematic as SchematicView;
            if (schematicView != null)
            {
                schematicView.RequestPropertyChanged(commandData.Application);
            }
            return Result.Succeeded;
        }
    }
}
