using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Schematic;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Selects and zooms to the model elements of the schematic node or feeder picked (posted by the schematic pane).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSchematicZoomElement : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SchematicView schematicView = ElectricalApplication._DockableSchematic as SchematicView;
            if (schematicView != null)
            {
                schematicView.RequestZoomElement(commandData.Application);
            }
            return Result.Succeeded;
        }
    }
}
