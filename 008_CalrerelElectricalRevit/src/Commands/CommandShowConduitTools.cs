/*
 * Brings the conduit tools pane into view; the pane was created and registered once during
 * startup.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.RevitTools;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Shows the conduit tools pane.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandShowConduitTools : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Uses the same guid the pane was registered with at startup, so this finds that pane.
            commandData.Application.GetDockablePane(new DockablePaneId(RevitToolsDialog.DockableRevitToolsDialogGuid)).Show();
            return Result.Succeeded;
        }
    }
}
