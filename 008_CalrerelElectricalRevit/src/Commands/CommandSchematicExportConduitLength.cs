using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.Schematic;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Writes the schematic's conduit and wire lengths to a workbook (posted by the schematic pane).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSchematicExportConduitLength : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            SchematicView schematicView = ElectricalApplication._DockableSchematic as SchematicView;
            if (schematicView != null)
            {
                schematicView.RequestExportConduitLength(commandData.Application);
            }
            return Result.Succeeded;
        }
    }
}
