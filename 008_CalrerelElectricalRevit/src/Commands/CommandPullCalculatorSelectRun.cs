using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Electrical.Revit.WirePull;

namespace Calrerel.Electrical.Revit.Commands
{
    /// <summary>
    /// Selects the run or part picked in the pull results (posted by the pane).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandPullCalculatorSelectRun : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            PullCalculatorDialog pullCalculatorDialog = ElectricalApplication._DockablePullCalculator as PullCalculatorDialog;
            if (pullCalculatorDialog != null)
            {
                pullCalculatorDialog.RequestSelectRun(commandData.Application);
            }
            return Result.Succeeded;
        }
    }
}
