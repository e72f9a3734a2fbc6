/*
 * Asks the docked pull calculator pane to recalculate the document's wire pulls through the
 * running application.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.WirePull;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Recalculates the wire pulls of the document (posted by the pane's Refresh).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandPullCalculatorExecute : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // If the pane is missing or is not a PullCalculatorDialog, the cast gives null,
            // nothing runs, and the command still succeeds.
            PullCalculatorDialog pullCalculatorDialog = ElectricalApplication._DockablePullCalculator as PullCalculatorDialog;
            if (pullCalculatorDialog != null)
            {
                pullCalculatorDialog.RequestExecute(commandData.Application);
            }
            return Result.Succeeded;
        }
    }
}
