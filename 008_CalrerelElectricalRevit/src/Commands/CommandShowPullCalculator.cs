/*
 * Brings the wire pull pane into view; the pane was created once at startup and is shared through
 * ElectricalApplication._DockablePullCalculator.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.WirePull;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Shows the wire pull pane.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandShowPullCalculator : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Finds the pane by the guid it was registered under; no transaction is opened because
            // the model is not changed.
            commandData.Application.GetDockablePane(new DockablePaneId(PullCalculatorDialog.DockablePullCalculatorDialogGuid)).Show();
            return Result.Succeeded;
        }
    }
}
