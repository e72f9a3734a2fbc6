using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Schematic;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Places the picked family type for the selected schematic node (posted by the schematic pane).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSchematicPlaceElement : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SchematicView schematicView = ElectricalApplication._DockableSchematic as SchematicView;
            if (schematicView != null)
            {
                schematicView.RequestPlaceElement(commandData.Application);
            }
            return Result.Succeeded;
        }
    }
}
